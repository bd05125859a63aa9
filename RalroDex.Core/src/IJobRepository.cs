/*
 * Async persistence contract for fiscal jobs and the outbox entries that go with their outcomes.
 * Inserting reports success as a bool. The success, failure and deadletter markers each take the
 * remote job id and an outbox idempotency key. The retry and manual methods act on a job by id,
 * and the three repair methods take only a cancellation token.
 */
using RalroDex.Core.Models;

namespace RalroDex.Core;

public interface IJobRepository
{
    Task<bool> TryInsertJobIgnoreAsync(JobRecord job, CancellationToken cancellationToken = default);
    /// <summary>
    /// The caller supplies the lock owner, the lease length and the current time, and the result is
    /// a nullable JobRecord for the given device.
    /// </summary>
    Task<JobRecord?> TryAcquireLeaseAsync(string deviceId, string lockOwner, TimeSpan leaseDuration, DateTimeOffset utcNow, CancellationToken cancellationToken = default);
    Task ReleaseStaleProcessingLeasesAsync(DateTimeOffset utcNow, CancellationToken cancellationToken = default);
    Task<int> CountByStateAsync(string deviceId, string state, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<JobRecord>> ListByStateAsync(string deviceId, string state, int take, CancellationToken cancellationToken = default);
    Task<JobRecord?> GetAsync(string jobId, CancellationToken cancellationToken = default);
    Task MarkSucceededWithResultAsync(string jobId, ResultRecord result, string remoteJobId, string outboxCompleteIdempotencyKey, CancellationToken cancellationToken = default);
    Task MarkFailedWithOutboxAsync(string jobId, string lastErrorJson, string remoteJobId, string outboxFailIdempotencyKey, CancellationToken cancellationToken = default);
    Task RequeueForRetryAsync(string jobId, DateTimeOffset nextRunAt, string? lastErrorJson, CancellationToken cancellationToken = default);
    Task ManualRetryAsync(string jobId, CancellationToken cancellationToken = default);
    Task ManualDeadletterAsync(string jobId, CancellationToken cancellationToken = default);
    Task MarkDeadletterWithOutboxAsync(string jobId, string lastErrorJson, string remoteJobId, string outboxFailIdempotencyKey, CancellationToken cancellationToken = default);
    Task RepairSucceededMissingOutboxAsync(CancellationToken cancellationToken = default);
    Task RepairFailedMissingOutboxAsync(CancellationToken cancellationToken = default);
    Task RepairProcessingMissingStartOutboxAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the device, remote job id and new payload, and reports through the bool whether a
    /// failed or deadlettered job was requeued.
    /// </summary>
    Task<bool> TryRequeueFailedOrDeadletterOnReofferAsync(string deviceId, string remoteJobId, string payloadJson, CancellationToken cancellationToken = default);
}
