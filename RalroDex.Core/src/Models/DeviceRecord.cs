/*
 * Immutable device snapshot: COM port, optional vendor profile, enabled flag, last health time and
 * status, and an optional degraded-until time.
 */
namespace RalroDex.Core.Models;

public sealed class DeviceRecord
{
    public required string DeviceId { get; init; }
    public required string ComPort { get; init; }
    public string? VendorProfile { get; init; }
    public bool IsEnabled { get; init; }
    public DateTimeOffset? LastHealthAt { get; init; }
    public string? LastHealthStatus { get; init; }
    public DateTimeOffset? DegradedUntil { get; init; }
}
