using RalroDex.Core.Remote;

namespace RalroDex.Core;

public static class GatewayDeviceRegistrationHelper
{
    /// <summary>
    /// True when gateway mode may use Dalvetec device routes: persisted API key envelope and
    /// device_id matches the key's DALVETEC fiscal_device_id.
    /// </summary>
    public static bool HasPersistedDeviceBinding(IGatewaySettingsProvider settings, ISecretStore secrets)
    {
        // Secrets stored before the envelope format count as no binding, even if an envelope
        // exists alongside them.
        if (secrets.HasLegacySecretsWithoutEnvelope())
        {
            return false;
        }

        var envelope = secrets.TryLoadEnvelope();
        if (envelope is null)
        {
            return false;
        }

        var s = settings.GetCurrent();
        if (string.IsNullOrWhiteSpace(s.DeviceId))
        {
            return false;
        }

        // The stored id must parse as a GUID. GUID comparison ignores case and format, so both "N"
        // and "D" forms of the same id match.
        return Guid.TryParse(s.DeviceId, out var id) && id == envelope.FiscalDeviceId;
    }

    /// <summary>
    /// Persist DALVETEC fiscal device id and API key for normal gateway mode.
    /// </summary>
    public static void PersistDeviceApiKeyBinding(
        IGatewaySettingsProvider settings,
        ISecretStore secrets,
        DeviceApiKeyEnvelope envelope,
        Action<GatewaySettings> saveSettings)
    {
        // Settings are saved before the secret. If SaveEnvelope throws, DeviceId already points at
        // the new device without a matching envelope, so HasPersistedDeviceBinding returns false.
        var updated = settings.GetCurrent();
        updated.DeviceId = envelope.FiscalDeviceId.ToString();
        saveSettings(updated);
        secrets.SaveEnvelope(envelope);
    }
}
