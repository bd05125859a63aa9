/*
 * Reads and writes the device API key on disk, sealed with GatewaySecretProtector. The JSON
 * envelope file is preferred, and the older secrets file serves only as a fallback source for the
 * key.
 */
using System.Text.Json;
using RalroDex.Core;
using RalroDex.Core.Remote;
using RalroDex.Shared;

namespace RalroDex.Infrastructure.Secrets;

/// <summary>
/// The device API key envelope (<c>device-api-key.dat</c>) and the legacy <c>secrets.dat</c>, sealed
/// with <see cref="GatewaySecretProtector"/> (DPAPI on Windows).
/// </summary>
public sealed class DpapiSecretStore : ISecretStore
{
    /// <summary>
    /// Falls back to the legacy file when the envelope is missing or unreadable or has no ApiKey.
    /// When neither file yields a key, the result is an empty string.
    /// </summary>
    public string ReadDeviceKey() =>
        TryLoadEnvelope()?.ApiKey ?? GatewaySecretProtector.Unprotect(ReadText(GatewayPaths.SecretsPath)) ?? "";

    public DeviceApiKeyEnvelope? TryLoadEnvelope()
    {
        var json = GatewaySecretProtector.Unprotect(ReadText(GatewayPaths.DeviceApiKeyEnvelopePath));
        if (json is null)
            return null;
        try
        {
            return JsonSerializer.Deserialize<DeviceApiKeyEnvelope>(json);
        }
        catch (JsonException)
        {
            // Malformed JSON is treated like a missing envelope and is not thrown.
            return null;
        }
    }

    public void SaveEnvelope(DeviceApiKeyEnvelope? envelope)
    {
        if (envelope is null)
        {
            ClearEnvelope();
            return;
        }

        // The root folder is created first so the write has a directory to go into.
        GatewayPaths.EnsureRootExists();
        File.WriteAllText(GatewayPaths.DeviceApiKeyEnvelopePath, GatewaySecretProtector.Protect(JsonSerializer.Serialize(envelope)));
    }

    public void ClearEnvelope() => File.Delete(GatewayPaths.DeviceApiKeyEnvelopePath);

    public bool HasLegacySecretsWithoutEnvelope() =>
        File.Exists(GatewayPaths.SecretsPath) && !File.Exists(GatewayPaths.DeviceApiKeyEnvelopePath);

    private static string? ReadText(string path) => File.Exists(path) ? File.ReadAllText(path) : null;
}
