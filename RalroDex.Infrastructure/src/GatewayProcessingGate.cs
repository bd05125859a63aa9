/*
 * Holds a volatile pause flag that worker threads read and any caller can toggle.
 */
using RalroDex.Core;

namespace RalroDex.Infrastructure;

public sealed class GatewayProcessingGate : IGatewayProcessingGate
{
    private volatile bool _paused;

    public bool IsPaused => _paused;

    public void Pause() => _paused = true;

    public void Resume() => _paused = false;
}
