/*
 * Immutable outbound entry for a job, with a string type, JSON payload, idempotency key, attempt
 * count and an optional next-run time.
 */
namespace RalroDex.Core.Models;

public sealed class OutboxRecord
{
    public required string OutboxId { get; init; }
    public required string JobId { get; init; }
    public required string Type { get; init; }
    public required string PayloadJson { get; init; }
    public required string IdempotencyKey { get; init; }
    public int Attempts { get; init; }
    public DateTimeOffset? NextRunAt { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset UpdatedAt { get; init; }
}
