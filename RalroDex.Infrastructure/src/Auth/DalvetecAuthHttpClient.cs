/*
 * Signs a user in and renews the session against a tRPC HTTP API. It returns the token pair, or
 * throws DalvetecAuthException with a message that can be shown to the user. Both public methods
 * share PostAsync. That method posts camelCase JSON through a named factory client and sorts the
 * outcome in a fixed order: unreachable server, refused credentials, a tRPC error body, a
 * non-success status, and finally the result.data payload.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using RalroDex.Core;
using RalroDex.Infrastructure.Fiscal;

namespace RalroDex.Infrastructure.Auth;

/// <summary>Signs in to DALVETEC (<c>auth.login</c>) and renews the session (<c>auth.refresh</c>).</summary>
public sealed class DalvetecAuthHttpClient : IDalvetecAuthClient
{
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly IGatewaySettingsProvider _settings;
    private readonly IHttpClientFactory _httpClientFactory;

    public DalvetecAuthHttpClient(IGatewaySettingsProvider settingsProvider, IHttpClientFactory httpClientFactory)
    {
        _settings = settingsProvider;
        _httpClientFactory = httpClientFactory;
    }

    public Task<DalvetecAuthTokens> LoginAsync(string email, string password, CancellationToken cancellationToken = default)
        => PostAsync("/trpc/auth.login", new { email, password }, "Invalid email or password.", cancellationToken);

    public Task<DalvetecAuthTokens> RefreshAsync(string refreshToken, CancellationToken cancellationToken = default)
        => PostAsync("/trpc/auth.refresh", new { refreshToken }, "Session expired. Please sign in again.", cancellationToken);

    private async Task<DalvetecAuthTokens> PostAsync(string path, object input, string unauthorizedMessage, CancellationToken cancellationToken)
    {
        // Without a resolvable base URL nothing is sent, and the caller gets a configuration
        // message.
        var baseUrl = DalvetecApiBaseResolver.Resolve(_settings.GetCurrent())
            ?? throw new DalvetecAuthException("API URL is not configured. Set Remote base URL or Dalvetec API base URL in Setup.");
        var client = _httpClientFactory.CreateClient("DalvetecAuthHttpClient");
        using var req = new HttpRequestMessage(HttpMethod.Post, baseUrl + path)
        {
            Content = new StringContent(JsonSerializer.Serialize(input, JsonOpts), Encoding.UTF8, "application/json")
        };

        string body;
        HttpStatusCode status;
        try
        {
            using var resp = await client.SendAsync(req, cancellationToken).ConfigureAwait(false);
            status = resp.StatusCode;
            body = await resp.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            // Only connection-level failures are wrapped here; cancellation and timeouts are not
            // caught and reach the caller unchanged.
            throw new DalvetecAuthException("The DALVETEC server cannot be reached. Check the network and the API URL.", ex);
        }

        // This check runs before the body is parsed, so a 401 or 403 gives the caller's chosen
        // message even when its body is not JSON.
        if (status is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            throw new DalvetecAuthException(unauthorizedMessage);
        try
        {
            using var doc = JsonDocument.Parse(body);
            // An error body is read before the status check, so the server's own message takes
            // precedence over the generic one.
            if (doc.RootElement.TryGetProperty("error", out var err))
                throw new DalvetecAuthException(TrpcJsonResponse.ExtractTrpcErrorMessage(err));
            if ((int)status >= 300)
                throw new DalvetecAuthException("The server returned an error. Try again later.");
            return TrpcJsonResponse.Data(doc.RootElement).Deserialize<DalvetecAuthTokens>(TrpcJsonResponse.StrictOptions)
                ?? throw new JsonException("No tokens.");
        }
        catch (JsonException ex)
        {
            // Covers a body that is not JSON, one without result.data, a payload that does not fit
            // the token shape, and a null payload.
            throw new DalvetecAuthException("The server returned an unexpected response. Check the API URL and try again.", ex);
        }
    }
}
