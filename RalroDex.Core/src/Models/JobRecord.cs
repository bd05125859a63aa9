/*
 * Immutable stored job that links a local JobId to the remote job and device. It holds a string
 * state, an attempt count, scheduling and lease fields (next run, locked-until, lock owner), the
 * raw payload and the last error JSON.
 */
namespace RalroDex.Core.Models;

public sealed class JobRecord
{
    public required string JobId { get; init; }
    public required string RemoteJobId { get; init; }
    public required string DeviceId { get; init; }
    public required string IdempotencyKey { get; init; }
    public required string State { get; init; }
    public int Attempts { get; init; }
    public DateTimeOffset? NextRunAt { get; init; }
    public DateTimeOffset? LockedUntil { get; init; }
    public string? LockOwner { get; init; }
    public required string PayloadJson { get; init; }
    public string? LastErrorJson { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset UpdatedAt { get; init; }
}
