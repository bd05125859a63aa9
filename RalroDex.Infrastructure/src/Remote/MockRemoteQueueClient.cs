/*
 * Used as the remote job queue when the mock remote is configured. Acquiring always returns no
 * jobs, and start, complete, fail and ping always report success. It keeps no state and ignores
 * every argument, so a worker polling it stays idle and nothing it reports is stored anywhere.
 */
using RalroDex.Core;
using RalroDex.Core.Remote;

namespace RalroDex.Infrastructure.Remote;

/// <summary>The remote queue when UseMockRemote is set: it offers no jobs and accepts every report.</summary>
public sealed class MockRemoteQueueClient : IRemoteQueueClient
{
    public Task<IReadOnlyList<RemoteJobDto>> AcquireJobsAsync(string deviceId, int limit, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<RemoteJobDto>>([]);

    public Task<bool> PostStartAsync(string remoteJobId, string idempotencyKey, CancellationToken cancellationToken = default)
        => Task.FromResult(true);

    public Task<bool> PostCompleteAsync(string remoteJobId, string idempotencyKey, RemoteCompleteBody body, CancellationToken cancellationToken = default)
        => Task.FromResult(true);

    public Task<bool> PostFailAsync(string remoteJobId, string idempotencyKey, RemoteFailBody body, CancellationToken cancellationToken = default)
        => Task.FromResult(true);

    public Task<bool> PingAsync(CancellationToken cancellationToken = default) => Task.FromResult(true);
}
