/*
 * Routes each queue operation to either the mock client or the HTTP client, chosen from the
 * current settings on every call. Because the choice is made per call, toggling UseMockRemote
 * affects the next call without recreating this object. If the setting flips partway through a
 * job's calls, the start and completion of that job can go to different backends.
 */
using RalroDex.Core;
using RalroDex.Core.Remote;

namespace RalroDex.Infrastructure.Remote;

public sealed class SwitchingRemoteQueueClient : IRemoteQueueClient
{
    private readonly IGatewaySettingsProvider _settingsProvider;
    private readonly MockRemoteQueueClient _mock;
    private readonly RemoteQueueHttpClient _http;

    public SwitchingRemoteQueueClient(
        IGatewaySettingsProvider settingsProvider,
        MockRemoteQueueClient mock,
        RemoteQueueHttpClient http)
    {
        _settingsProvider = settingsProvider;
        _mock = mock;
        _http = http;
    }

    /// <summary>
    /// Settings are read on each access with no caching, so every forwarded call below can pick a
    /// different client.
    /// </summary>
    private IRemoteQueueClient Inner =>
        _settingsProvider.GetCurrent().UseMockRemote ? _mock : _http;

    public Task<IReadOnlyList<RemoteJobDto>> AcquireJobsAsync(string deviceId, int limit, CancellationToken cancellationToken = default)
        => Inner.AcquireJobsAsync(deviceId, limit, cancellationToken);

    public Task<bool> PostStartAsync(string remoteJobId, string idempotencyKey, CancellationToken cancellationToken = default)
        => Inner.PostStartAsync(remoteJobId, idempotencyKey, cancellationToken);

    public Task<bool> PostCompleteAsync(string remoteJobId, string idempotencyKey, RemoteCompleteBody body, CancellationToken cancellationToken = default)
        => Inner.PostCompleteAsync(remoteJobId, idempotencyKey, body, cancellationToken);

    public Task<bool> PostFailAsync(string remoteJobId, string idempotencyKey, RemoteFailBody body, CancellationToken cancellationToken = default)
        => Inner.PostFailAsync(remoteJobId, idempotencyKey, body, cancellationToken);

    public Task<bool> PingAsync(CancellationToken cancellationToken = default)
        => Inner.PingAsync(cancellationToken);
}
