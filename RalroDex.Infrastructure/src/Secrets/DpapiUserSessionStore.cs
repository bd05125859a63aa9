/*
 * Keeps the signed-in user's tokens as JSON sealed by GatewaySecretProtector, in a file on Windows
 * and in a config value elsewhere. Read gives null when nothing is stored, when unsealing gives
 * null, or when the JSON does not parse, so every such case reads as signed out. Write(null) is
 * the same as Clear.
 */
using System.Text.Json;
using RalroDex.Core;
using RalroDex.Infrastructure.Config;
using RalroDex.Shared;

namespace RalroDex.Infrastructure.Secrets;

/// <summary>
/// The signed-in user's tokens, sealed with <see cref="GatewaySecretProtector"/>: on Windows in
/// <c>user-session.dat</c> (DPAPI), elsewhere in <c>config.json</c> as <c>protectedAccessTokenB64</c>.
/// </summary>
public sealed class DpapiUserSessionStore : IUserSessionStore
{
    private const string ConfigValueName = "protectedAccessTokenB64";

    public DalvetecAuthTokens? Read()
    {
        var json = GatewaySecretProtector.Unprotect(OperatingSystem.IsWindows()
            ? File.Exists(GatewayPaths.UserSessionPath) ? File.ReadAllText(GatewayPaths.UserSessionPath) : null
            : FileGatewaySettingsProvider.ReadValue(ConfigValueName));
        if (json is null)
            return null;
        try
        {
            // Deserialize can itself return null, for example for the JSON text null.
            return JsonSerializer.Deserialize<DalvetecAuthTokens>(json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public void Write(DalvetecAuthTokens? tokens)
    {
        if (tokens is null)
        {
            Clear();
            return;
        }

        var sealedValue = GatewaySecretProtector.Protect(JsonSerializer.Serialize(tokens));
        if (OperatingSystem.IsWindows())
        {
            GatewayPaths.EnsureRootExists();
            File.WriteAllText(GatewayPaths.UserSessionPath, sealedValue);
        }
        else
        {
            FileGatewaySettingsProvider.WriteValue(ConfigValueName, sealedValue);
        }
    }

    public void Clear()
    {
        if (OperatingSystem.IsWindows())
            File.Delete(GatewayPaths.UserSessionPath);
        else
            FileGatewaySettingsProvider.WriteValue(ConfigValueName, null);
    }
}
