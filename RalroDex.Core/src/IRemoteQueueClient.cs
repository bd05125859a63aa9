/*
 * Declares the job-queue calls: fetch jobs for a device with a limit, report each job's start,
 * completion or failure, and ping the queue.
 */
using RalroDex.Core.Remote;

namespace RalroDex.Core;

public interface IRemoteQueueClient
{
    Task<IReadOnlyList<RemoteJobDto>> AcquireJobsAsync(string deviceId, int limit, CancellationToken cancellationToken = default);
    /// <summary>
    /// Each report call takes an idempotency key as well as the job id, and answers only with a
    /// bool.
    /// </summary>
    Task<bool> PostStartAsync(string remoteJobId, string idempotencyKey, CancellationToken cancellationToken = default);
    Task<bool> PostCompleteAsync(string remoteJobId, string idempotencyKey, RemoteCompleteBody body, CancellationToken cancellationToken = default);
    Task<bool> PostFailAsync(string remoteJobId, string idempotencyKey, RemoteFailBody body, CancellationToken cancellationToken = default);
    Task<bool> PingAsync(CancellationToken cancellationToken = default);
}
