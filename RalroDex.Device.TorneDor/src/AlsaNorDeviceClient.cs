/*
 * Sends request XML to a command path on the fiscal server and turns the KasaOdgovor reply into
 * typed outcomes. Host and port come from the current settings. Every public method goes through
 * PostAsync, which yields either a parsed OK reply or a mapped error. Named answers are then read
 * through Answer, which treats missing and blank values alike.
 */
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using RalroDex.Core;

namespace RalroDex.Device.TorneDor;

/// <summary>
/// Device client of the fiscal server (galberel.exe): posts request XML to
/// <c>http://TfsHost:TfsPort/&lt;path&gt;</c> and reads the KasaOdgovor reply.
/// </summary>
public sealed class AlsaNorDeviceClient : IAlbeLorClient
{
    private readonly IGatewaySettingsProvider _settingsProvider;
    /// <summary>
    /// One client per instance. A request that runs past 30 seconds is cancelled by HttpClient and
    /// reported by PostAsync as a timeout.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(30) };

    public AlsaNorDeviceClient(IGatewaySettingsProvider settingsProvider)
    {
        _settingsProvider = settingsProvider;
    }

    public async Task<DeviceHealthOutcome> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        // The reply's answers are ignored; only whether an error came back decides the outcome.
        var (_, error) = await PostAsync("ProvjeriStatusUredjaja", new XElement("Zahtjev").ToString(), cancellationToken);
        return error is null
            ? new DeviceHealthOutcome.Ok()
            : new DeviceHealthOutcome.Error { DeviceError = error };
    }

    /// <summary>OsnovneInformacije gives the whole identity; failing that, Ping gives IBFM and FM without the factory id.</summary>
    public async Task<FiscalHardwareIdentityOutcome> GetHardwareIdentityAsync(CancellationToken cancellationToken = default)
    {
        var empty = new XElement("Zahtjev").ToString();
        // This call's error is discarded; any failure here leads on to the Ping fallback.
        var (info, _) = await PostAsync("OsnovneInformacije", empty, cancellationToken);
        // All three answers must be present and non-blank for a complete identity; a reply lacking
        // any one of them falls through to Ping.
        if (info is not null && Answer(info, "IBFM") is { } ibfm && Answer(info, "FM6") is { } fm && Answer(info, "FabrickiBroj") is { } factory)
        {
            return new FiscalHardwareIdentityOutcome.Ok { Identity = new FiscalHardwareIdentity(ibfm, fm, factory) };
        }

        var (ping, error) = await PostAsync("Ping", empty, cancellationToken);
        if (ping is not null && Answer(ping, "IBFM4") is { } pingIbfm && Answer(ping, "FM6") is { } pingFm)
        {
            return new FiscalHardwareIdentityOutcome.Incomplete { Partial = new FiscalHardwareIdentityPartial(pingIbfm, pingFm) };
        }

        // error is null when Ping succeeded but lacked IBFM4 or FM6, so that case gets the fixed
        // IDENTITY_UNAVAILABLE error. Otherwise Ping's own error is reported.
        return new FiscalHardwareIdentityOutcome.Error
        {
            DeviceError = error ?? DeviceErrorMapper.FromVendor("IDENTITY_UNAVAILABLE", "The device reported no fiscal identity.")
        };
    }

    public Task<FiscalizeOutcome> InitializeAsync(string operatorId, string password, CancellationToken cancellationToken = default)
    {
        // XElement escapes markup characters in the operator id and the password.
        var xml = new XElement("Operator", new XElement("BrojOperatora", operatorId), new XElement("Lozinka", password)).ToString();
        return ExecuteDeviceCommandAsync("Inicijalizacija", xml, cancellationToken);
    }

    public Task<FiscalizeOutcome> FiscalizeReceiptAsync(FiscalizeRequest request, CancellationToken cancellationToken = default)
        => ExecuteDeviceCommandAsync("stampatifiskalniracun", request.RacunZahtjevXml, cancellationToken);

    public async Task<FiscalizeOutcome> ExecuteDeviceCommandAsync(string tfsPath, string requestXml, CancellationToken cancellationToken = default)
    {
        var (reply, error) = await PostAsync(tfsPath, requestXml, cancellationToken);
        if (reply is null)
        {
            // PostAsync always pairs a null reply with a non-null error, which the null-forgiving
            // operator relies on.
            return new FiscalizeOutcome.Failure { Error = error! };
        }

        // Each field is null when its answer is missing or blank. Example: Datum D with Vrijeme T
        // gives "D T", and Datum alone gives D. With no Datum the result is null, even if Vrijeme
        // is present.
        var datum = Answer(reply, "Datum");
        var vrijeme = Answer(reply, "Vrijeme");
        return new FiscalizeOutcome.Success
        {
            Result = new FiscalizeResult
            {
                FiscalReceiptNumber = Answer(reply, "BrojRacuna"),
                FiscalDateTime = datum is null ? null : vrijeme is null ? datum : $"{datum} {vrijeme}",
                ReceiptTotal = Answer(reply, "UkupanIznos"),
                RawResponseXml = reply.RawXml
            }
        };
    }

    /// <summary>Gives the parsed OK reply, or the mapped error of a refused command, an HTTP failure or a timeout.</summary>
    private async Task<(ParsedKasaOdgovor? Reply, DeviceError? Error)> PostAsync(string path, string xml, CancellationToken cancellationToken)
    {
        var s = _settingsProvider.GetCurrent();
        // Settings are read on every call, so a changed host or port applies to the next request.
        // A leading slash is trimmed, so "/Ping" and "Ping" give the same URL.
        var url = $"http://{s.TfsHost}:{s.TfsPort}/{path.TrimStart('/')}";
        try
        {
            using var content = new StringContent(xml, Encoding.UTF8, "text/xml");
            using var resp = await _http.PostAsync(url, content, cancellationToken);
            var body = await resp.Content.ReadAsStringAsync(cancellationToken);
            if (!resp.IsSuccessStatusCode)
            {
                return (null, DeviceErrorMapper.FromHttp($"Fiscal server answered {(int)resp.StatusCode} for /{path}."));
            }

            var parsed = KasaOdgovorParser.Parse(body);
            return parsed.IsOk ? (parsed, null) : (null, DeviceErrorMapper.FromVendor(parsed.ErrorMessage));
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // Reached when the HttpClient timeout fired, not the caller. A caller's own
            // cancellation is not caught and propagates.
            return (null, DeviceErrorMapper.Timeout());
        }
        catch (HttpRequestException ex)
        {
            return (null, DeviceErrorMapper.FromHttp(ex.Message));
        }
    }

    private static string? Answer(ParsedKasaOdgovor reply, string name) =>
        reply.Answers.TryGetValue(name, out var v) && !string.IsNullOrWhiteSpace(v) ? v : null;
}
