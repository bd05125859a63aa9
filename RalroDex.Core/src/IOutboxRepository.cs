/*
 * Async access to outbox entries: fetch up to take entries due at a given time, delete one, or set
 * its next run time.
 */
using RalroDex.Core.Models;

namespace RalroDex.Core;

public interface IOutboxRepository
{
    Task<IReadOnlyList<OutboxRecord>> GetDueAsync(DateTimeOffset utcNow, int take, CancellationToken cancellationToken = default);
    Task DeleteAsync(string outboxId, CancellationToken cancellationToken = default);
    Task ScheduleRetryAsync(string outboxId, DateTimeOffset nextRunAt, CancellationToken cancellationToken = default);
}
