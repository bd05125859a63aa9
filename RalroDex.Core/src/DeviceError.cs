namespace RalroDex.Core;

/// <summary>
/// A device or validation failure: its category, a stable code, a message for people, and whether a
/// retry can help. Workers store it as camelCase JSON.
/// </summary>
public sealed class DeviceError
{
    public required string Category { get; init; }
    public required string Code { get; init; }
    public required string Message { get; init; }
    public bool Retryable { get; init; }
}
