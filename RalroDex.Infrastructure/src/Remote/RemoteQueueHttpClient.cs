/*
 * Talks to the remote job queue over HTTP using tRPC-style routes. Jobs are fetched with a GET
 * whose input is URL-escaped JSON in the query string. Start, completion and failure are POSTed as
 * JSON bodies with an Idempotency-Key header. Each call re-reads settings for the base URL and
 * reads the device key from the secret store, so changes apply without rebuilding the client. A
 * missing base URL makes calls return an empty list or false without sending anything, and a 401
 * or 403 on queue calls throws DeviceApiKeyUnauthorizedException.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using RalroDex.Core;
using RalroDex.Core.Remote;
using RalroDex.Infrastructure.Fiscal;
using RalroDex.Infrastructure.Auth;

namespace RalroDex.Infrastructure.Remote;

public sealed class RemoteQueueHttpClient : IRemoteQueueClient, IDisposable
{
    /// <summary>
    /// Camel-case names and omitted nulls shape both the query input and the mutation bodies, e.g.
    /// a null message in a fail body is left out of the JSON. The same options are handed to the
    /// response parser.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    private readonly IGatewaySettingsProvider _settingsProvider;
    private readonly ISecretStore _secretStore;
    private readonly HttpClient _http;
    /// <summary>
    /// True only when this instance created the HttpClient, so Dispose never closes an injected
    /// one.
    /// </summary>
    private readonly bool _ownsHttp;

    public RemoteQueueHttpClient(IGatewaySettingsProvider settingsProvider, ISecretStore secretStore)
        : this(
            settingsProvider,
            secretStore,
            new HttpClient { Timeout = TimeSpan.FromSeconds(60) },
            ownsHttp: true)
    {
    }

    /// <summary>
    /// Test / DI seam: inject a configured <see cref="HttpClient"/>.
    /// </summary>
    public RemoteQueueHttpClient(IGatewaySettingsProvider settingsProvider, ISecretStore secretStore, HttpClient http)
        : this(settingsProvider, secretStore, http, ownsHttp: false)
    {
    }

    private RemoteQueueHttpClient(
        IGatewaySettingsProvider settingsProvider,
        ISecretStore secretStore,
        HttpClient http,
        bool ownsHttp)
    {
        _settingsProvider = settingsProvider;
        _secretStore = secretStore;
        _http = http;
        _ownsHttp = ownsHttp;
    }

    public void Dispose()
    {
        if (_ownsHttp)
        {
            _http.Dispose();
        }
    }

    public async Task<IReadOnlyList<RemoteJobDto>> AcquireJobsAsync(
        string deviceId,
        int limit,
        CancellationToken cancellationToken = default)
    {
        var baseUrl = ResolveBaseUrl();
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return Array.Empty<RemoteJobDto>();
        }

        var inputObj = new { deviceId, limit };
        // Example: deviceId "d1" with limit 5 serializes to {"deviceId":"d1","limit":5}, which is
        // percent-escaped into the input query parameter.
        var inputJson = Uri.EscapeDataString(JsonSerializer.Serialize(inputObj, JsonOpts));
        var url = baseUrl + "/trpc/fiscal.devices.acquireJobs?input=" + inputJson;

        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        AddAuth(req);
        using var resp = await _http.SendAsync(req, cancellationToken);
        // Rejection is checked before the success test, so a refused key raises instead of being
        // read as an empty queue; other failure statuses yield an empty list.
        ThrowIfUnauthorized(resp);
        if (!resp.IsSuccessStatusCode)
        {
            return Array.Empty<RemoteJobDto>();
        }

        var body = await resp.Content.ReadAsStringAsync(cancellationToken);
        if (string.IsNullOrWhiteSpace(body))
        {
            return Array.Empty<RemoteJobDto>();
        }

        return TrpcFiscalQueueParser.ParseAcquireJobsResult(body, JsonOpts);
    }

    public Task<bool> PostStartAsync(
        string remoteJobId,
        string idempotencyKey,
        CancellationToken cancellationToken = default)
        => PostTrpcMutationAsync(
            "/trpc/fiscal.jobs.dispatchStart",
            idempotencyKey,
            new { jobId = remoteJobId },
            cancellationToken);

    public Task<bool> PostCompleteAsync(
        string remoteJobId,
        string idempotencyKey,
        RemoteCompleteBody body,
        CancellationToken cancellationToken = default)
        => PostTrpcMutationAsync(
            "/trpc/fiscal.jobs.dispatchComplete",
            idempotencyKey,
            new
            {
                jobId = remoteJobId,
                fiscalReceiptNumber = body.FiscalReceiptNumber,
                fiscalDateTime = body.FiscalDateTime,
                receiptTotal = body.ReceiptTotal,
                rawResponseSnapshot = body.RawResponseSnapshot
            },
            cancellationToken);

    public Task<bool> PostFailAsync(
        string remoteJobId,
        string idempotencyKey,
        RemoteFailBody body,
        CancellationToken cancellationToken = default)
        => PostTrpcMutationAsync(
            "/trpc/fiscal.jobs.dispatchFail",
            idempotencyKey,
            new { jobId = remoteJobId, errorCode = body.ErrorCode, message = body.Message, retryable = body.Retryable },
            cancellationToken);

    /// <summary>
    /// Lightweight API host ping for dashboard (not for worker hot path).
    /// </summary>
    public async Task<bool> PingAsync(CancellationToken cancellationToken = default)
    {
        var baseUrl = ResolveBaseUrl();
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return false;
        }

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, baseUrl + "/");
            AddAuth(req);
            // Reading headers only is enough because just the status code is used.
            using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            if (resp.IsSuccessStatusCode)
            {
                return true;
            }

            // 401, 403 and 404 still count as reachable because the host answered. Unlike the
            // queue calls, the ping does not throw on a refused key.
            return resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or
                HttpStatusCode.NotFound;
        }
        catch
        {
            // Any exception, including timeouts and cancellation, is reported as unreachable.
            return false;
        }
    }

    private async Task<bool> PostTrpcMutationAsync<T>(
        string relativePath,
        string idempotencyKey,
        T rawBodyObject,
        CancellationToken cancellationToken)
    {
        var baseUrl = ResolveBaseUrl();
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return false;
        }

        var url = baseUrl + relativePath;

        using var req = new HttpRequestMessage(HttpMethod.Post, url);
        AddAuth(req);
        // The key goes through Sanitize before being attached, and TryAddWithoutValidation skips
        // header format checks.
        req.Headers.TryAddWithoutValidation("Idempotency-Key", DalvetecIdempotencyKey.Sanitize(idempotencyKey));
        var json = JsonSerializer.Serialize(rawBodyObject, JsonOpts);
        req.Content = new StringContent(json, Encoding.UTF8, "application/json");
        using var resp = await _http.SendAsync(req, cancellationToken);
        ThrowIfUnauthorized(resp);
        // Only the status is reported; the response body is not read.
        return resp.IsSuccessStatusCode;
    }

    private string? ResolveBaseUrl()
    {
        return DalvetecApiBaseResolver.Resolve(_settingsProvider.GetCurrent());
    }

    private void AddAuth(HttpRequestMessage req)
    {
        // Read on every request; when the key is null or empty, the request is sent without an
        // Authorization header.
        var key = _secretStore.ReadDeviceKey();
        if (!string.IsNullOrEmpty(key))
        {
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key);
        }
    }

    private static void ThrowIfUnauthorized(HttpResponseMessage resp)
    {
        if (resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            throw new DeviceApiKeyUnauthorizedException("Device API key was rejected by DALVETEC.");
        }
    }
}
