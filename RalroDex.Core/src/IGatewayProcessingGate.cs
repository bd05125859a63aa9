/*
 * Pause and resume switch whose current state is read through IsPaused.
 */
namespace RalroDex.Core;

public interface IGatewayProcessingGate
{
    bool IsPaused { get; }
    void Pause();
    void Resume();
}
