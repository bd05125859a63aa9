/*
 * Calls the server's tRPC procedures for fiscal devices and organization API keys, and turns every
 * failure into a user-facing exception. Each public method resolves the base URL and takes the
 * same named HttpClient. List, register, mint and revoke pass a send delegate to
 * SendWithRefreshAsync, which attaches the stored session access token, refreshes once on a 401
 * and saves the renewed tokens. Introspect sends no Authorization header, and Heartbeat
 * authenticates with the device key from the secret store. Each response is checked first for a
 * tRPC "error" property, then for its status, and only then parsed; a JsonException from parsing
 * becomes a generic DalvetecFiscalDevicesException.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using RalroDex.Core;
using RalroDex.Infrastructure.Auth;

namespace RalroDex.Infrastructure.Fiscal;

/// <summary>tRPC calls to DALVETEC <c>fiscal.devices.*</c> and <c>org.apiKeys.*</c>.</summary>
public sealed class DalvetecFiscalDevicesHttpClient : IDalvetecFiscalDevicesClient
{
	/// <summary>
	/// The payloads are anonymous objects whose property names are already camelCase, so this
	/// policy leaves them as written.
	/// </summary>
	private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

	/// <summary>
	/// Computed once per process; ToString(3) yields major.minor.build, for example "1.4.2", and
	/// "0.0" is used when the assembly has no version.
	/// </summary>
	private static string UserAgent { get; } =
		$"RalroDex/{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0"} (Windows; DALVETEC-Fiscal)";

	private readonly IGatewaySettingsProvider _settings;
	private readonly IUserSessionStore _sessionStore;
	private readonly ISecretStore _secretStore;
	private readonly IDalvetecAuthClient _authClient;
	private readonly IHttpClientFactory _httpClientFactory;

	public DalvetecFiscalDevicesHttpClient(
		IGatewaySettingsProvider settingsProvider,
		IUserSessionStore sessionStore,
		ISecretStore secretStore,
		IDalvetecAuthClient authClient,
		IHttpClientFactory httpClientFactory)
	{
		_settings = settingsProvider;
		_sessionStore = sessionStore;
		_secretStore = secretStore;
		_authClient = authClient;
		_httpClientFactory = httpClientFactory;
	}

	public async Task<IReadOnlyList<FiscalDeviceListItem>> ListDevicesAsync(CancellationToken cancellationToken = default)
	{
		var baseUrl = RequireBaseUrl();
		// Every method asks the factory for this same client name.
		var client = _httpClientFactory.CreateClient("DalvetecFiscalDevicesHttpClient");
		// The delegate builds a new HttpRequestMessage on each call because SendWithRefreshAsync
		// may invoke it twice, and HttpClient rejects resending a message that was already sent.
		var body = await SendWithRefreshAsync(async accessToken =>
		{
			using var req = new HttpRequestMessage(HttpMethod.Get, baseUrl + "/trpc/fiscal.devices.list");
			req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			req.Headers.UserAgent.ParseAdd(UserAgent);
			return await client.SendAsync(req, cancellationToken).ConfigureAwait(false);
		}, cancellationToken).ConfigureAwait(false);

		// SendWithRefreshAsync has already turned error bodies and non-2xx statuses into
		// DalvetecFiscalDevicesException. Only a malformed success payload reaches this catch.
		try
		{
			return TrpcFiscalDevicesParser.ParseDeviceList(body);
		}
		catch (JsonException ex)
		{
			throw new DalvetecFiscalDevicesException(
				"The server returned an unexpected response. Check the API URL and try again.",
				inner: ex);
		}
	}

	public async Task<FiscalDeviceRegisterResult> RegisterDeviceAsync(
		FiscalHardwareIdentity identity,
		CancellationToken cancellationToken = default)
	{
		var baseUrl = RequireBaseUrl();
		var client = _httpClientFactory.CreateClient("DalvetecFiscalDevicesHttpClient");
		// Serialized once outside the delegate, so a retry after a token refresh sends exactly the
		// same JSON string.
		var payload = JsonSerializer.Serialize(
			new { ibfm = identity.Ibfm, fmSignature = identity.FmSignature, factoryId = identity.FactoryId },
			JsonOpts);

		var body = await SendWithRefreshAsync(async accessToken =>
		{
			using var req = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/trpc/fiscal.devices.register");
			req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			req.Headers.UserAgent.ParseAdd(UserAgent);
			req.Content = new StringContent(payload, Encoding.UTF8, "application/json");
			return await client.SendAsync(req, cancellationToken).ConfigureAwait(false);
		}, cancellationToken).ConfigureAwait(false);

		try
		{
			return TrpcFiscalDevicesParser.ParseRegisterResult(body);
		}
		catch (JsonException ex)
		{
			throw new DalvetecFiscalDevicesException(
				"The server returned an unexpected response. Check the API URL and try again.",
				inner: ex);
		}
	}

	public async Task<DeviceApiKeyMintResult> MintDeviceApiKeyAsync(
		Guid deviceId,
		CancellationToken cancellationToken = default)
	{
		var baseUrl = RequireBaseUrl();
		var client = _httpClientFactory.CreateClient("DalvetecFiscalDevicesHttpClient");
		// Produces {"deviceId":"<guid>"}, because System.Text.Json writes a Guid as a string.
		var payload = JsonSerializer.Serialize(new { deviceId }, JsonOpts);

		var body = await SendWithRefreshAsync(async accessToken =>
		{
			using var req = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/trpc/fiscal.devices.mintApiKey");
			req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			req.Headers.UserAgent.ParseAdd(UserAgent);
			req.Content = new StringContent(payload, Encoding.UTF8, "application/json");
			return await client.SendAsync(req, cancellationToken).ConfigureAwait(false);
		}, cancellationToken).ConfigureAwait(false);

		try
		{
			return TrpcFiscalDevicesParser.ParseMintResult(body);
		}
		catch (JsonException ex)
		{
			throw new DalvetecFiscalDevicesException(
				"The server returned an unexpected response. Check the API URL and try again.",
				inner: ex);
		}
	}

	public async Task<DeviceApiKeyIntrospectResult> IntrospectApiKeyAsync(
		string apiKey,
		CancellationToken cancellationToken = default)
	{
		var baseUrl = RequireBaseUrl();
		var client = _httpClientFactory.CreateClient("DalvetecFiscalDevicesHttpClient");
		var payload = JsonSerializer.Serialize(new { key = apiKey }, JsonOpts);

		// No bearer token is attached and no refresh is attempted: the key being checked travels
		// in the body as "key".
		using var req = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/trpc/org.apiKeys.introspect");
		req.Headers.UserAgent.ParseAdd(UserAgent);
		req.Content = new StringContent(payload, Encoding.UTF8, "application/json");

		using var resp = await client.SendAsync(req, cancellationToken).ConfigureAwait(false);
		var body = await resp.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
		// The body is checked before the status, so a tRPC error message from the server takes
		// precedence over the generic per-status text from MapHttpException.
		TryThrowTrpcErrorInBody(body);
		if (!resp.IsSuccessStatusCode)
			throw MapHttpException(resp.StatusCode);

		try
		{
			return TrpcFiscalDevicesParser.ParseIntrospectResult(body);
		}
		catch (JsonException ex)
		{
			throw new DalvetecFiscalDevicesException(
				"The server returned an unexpected response. Check the API URL and try again.",
				inner: ex);
		}
	}

	public async Task RevokeApiKeyAsync(Guid apiKeyId, CancellationToken cancellationToken = default)
	{
		var baseUrl = RequireBaseUrl();
		var client = _httpClientFactory.CreateClient("DalvetecFiscalDevicesHttpClient");
		var payload = JsonSerializer.Serialize(new { id = apiKeyId }, JsonOpts);

		await SendWithRefreshAsync(async accessToken =>
		{
			using var req = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/trpc/org.apiKeys.revoke");
			req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			req.Headers.UserAgent.ParseAdd(UserAgent);
			req.Content = new StringContent(payload, Encoding.UTF8, "application/json");
			return await client.SendAsync(req, cancellationToken).ConfigureAwait(false);
		}, cancellationToken).ConfigureAwait(false);
	}

	public async Task HeartbeatAsync(
		Guid deviceId,
		FiscalHardwareIdentity identity,
		string? localHealthStatus = null,
		CancellationToken cancellationToken = default)
	{
		var baseUrl = RequireBaseUrl();
		// Heartbeat uses the device key instead of the user session, so a null or empty key fails
		// here before any request is sent.
		var apiKey = _secretStore.ReadDeviceKey();
		if (string.IsNullOrEmpty(apiKey))
			throw new DeviceApiKeyUnauthorizedException("Device API key is not configured on this install.");

		var client = _httpClientFactory.CreateClient("DalvetecFiscalDevicesHttpClient");
		var payload = JsonSerializer.Serialize(
			new
			{
				deviceId,
				ibfm = identity.Ibfm,
				fmSignature = identity.FmSignature,
				factoryId = identity.FactoryId,
				localHealthStatus,
			},
			JsonOpts);

		using var req = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/trpc/fiscal.devices.heartbeat");
		req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
		req.Headers.UserAgent.ParseAdd(UserAgent);
		req.Content = new StringContent(payload, Encoding.UTF8, "application/json");

		using var resp = await client.SendAsync(req, cancellationToken).ConfigureAwait(false);
		var body = await resp.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
		// 401 and 403 are checked before the body, so a rejected key always surfaces as
		// DeviceApiKeyUnauthorizedException, even when the body also carries a tRPC error, and
		// callers can tell it apart from other failures.
		if (resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
			throw new DeviceApiKeyUnauthorizedException("Device API key was rejected by DALVETEC.");

		TryThrowTrpcErrorInBody(body);
		if (!resp.IsSuccessStatusCode)
			throw MapHttpException(resp.StatusCode);
	}

	/// <summary>
	/// Every public method calls this first, so a missing base URL fails before a client is created
	/// or a token is read.
	/// </summary>
	private string RequireBaseUrl()
	{
		var baseUrl = DalvetecApiBaseResolver.Resolve(_settings.GetCurrent());
		if (string.IsNullOrWhiteSpace(baseUrl))
			throw new DalvetecFiscalDevicesException("API URL is not configured. Set Remote base URL or Dalvetec API base URL in Setup.");

		return baseUrl;
	}

	/// <summary>
	/// Returns the response body as a string only after it has passed the error-body and status
	/// checks. It makes at most one refresh. If the retry also returns 401, MapHttpException maps
	/// that to the "Session expired" message. A missing session fails before anything is sent.
	/// </summary>
	private async Task<string> SendWithRefreshAsync(
		Func<string, Task<HttpResponseMessage>> send,
		CancellationToken cancellationToken)
	{
		// A null session means no sign-in has been stored, so no request is attempted.
		var session = _sessionStore.Read()
			?? throw new DalvetecFiscalDevicesException("Session expired. Please sign in again.");

		using var resp = await send(session.AccessToken).ConfigureAwait(false);
		if (resp.StatusCode == HttpStatusCode.Unauthorized)
		{
			DalvetecAuthTokens renewed;
			try
			{
				// The old refresh token is exchanged. Auth failures are rewrapped and keep their
				// UserMessage, so callers only need to catch DalvetecFiscalDevicesException.
				renewed = await _authClient.RefreshAsync(session.RefreshToken, cancellationToken).ConfigureAwait(false);
			}
			catch (DalvetecAuthException ex)
			{
				throw new DalvetecFiscalDevicesException(ex.UserMessage, inner: ex);
			}

			// The renewed tokens are persisted before the retry, so they remain stored even if the
			// retry fails.
			_sessionStore.Write(renewed);
			using var retry = await send(renewed.AccessToken).ConfigureAwait(false);
			var retryBody = await retry.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
			TryThrowTrpcErrorInBody(retryBody);
			if (!retry.IsSuccessStatusCode)
				throw MapHttpException(retry.StatusCode);

			return retryBody;
		}

		// Any non-401 response, including 403 or 5xx, goes through the same body-then-status
		// checks without a refresh.
		var body = await resp.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
		TryThrowTrpcErrorInBody(body);
		if (!resp.IsSuccessStatusCode)
			throw MapHttpException(resp.StatusCode);

		return body;
	}

	/// <summary>
	/// Parses the body, and if the root has an "error" property, throws with the mapped message and
	/// the extracted code. Bodies that are not JSON or have an unexpected shape are ignored, so the
	/// caller falls through to its status check.
	/// </summary>
	private static void TryThrowTrpcErrorInBody(string body)
	{
		try
		{
			using var doc = JsonDocument.Parse(body);
			if (!doc.RootElement.TryGetProperty("error", out var err))
				return;

			var raw = TrpcJsonResponse.ExtractTrpcErrorMessage(err);
			var message = MapFiscalUserMessage(raw);
			var code = TrpcJsonResponse.ExtractTrpcErrorCode(err);
			throw new DalvetecFiscalDevicesException(message, code);
		}
		catch (DalvetecFiscalDevicesException)
		{
			throw;
		}
		catch
		{
			// Non-JSON or unexpected shape — ignore here
		}
	}

	/// <summary>
	/// Builds the exception but does not throw it; callers write "throw MapHttpException(...)". For
	/// example, 409 gives the already-registered text, 503 the unavailable text, and 500 or 404 the
	/// default message. The exception is created without a code, unlike the ones built from tRPC
	/// errors.
	/// </summary>
	private static DalvetecFiscalDevicesException MapHttpException(HttpStatusCode status)
	{
		string message;
		switch (status)
		{
			case HttpStatusCode.Forbidden:
				message = "You do not have permission to manage fiscal devices for this organization. Ask an administrator to grant fiscal device access.";
				break;
			case HttpStatusCode.Unauthorized:
				message = "Session expired. Please sign in again.";
				break;
			case HttpStatusCode.Conflict:
				message = "This fiscal device is already registered. If you reinstalled the app, an administrator may need to remove the old registration before you can add it again.";
				break;
			case HttpStatusCode.BadGateway:
			case HttpStatusCode.ServiceUnavailable:
			case HttpStatusCode.GatewayTimeout:
				message = "The DALVETEC server is temporarily unavailable.";
				break;
			default:
				message = "The server returned an error. Try again later.";
				break;
		}

		return new DalvetecFiscalDevicesException(message);
	}

	/// <summary>
	/// Matching is exact and case-sensitive, so any other wording, including a differently
	/// capitalized variant, passes through to the user unchanged.
	/// </summary>
	private static string MapFiscalUserMessage(string serverMessage)
	{
		switch (serverMessage)
		{
			case "You must be logged in to access this resource":
				return "Session expired. Please sign in again.";
			case "You do not have permission to access this resource":
				return "You do not have permission to manage fiscal devices for this organization.";
			default:
				return serverMessage;
		}
	}
}
