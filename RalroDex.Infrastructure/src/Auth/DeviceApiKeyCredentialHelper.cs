using RalroDex.Core;

namespace RalroDex.Infrastructure.Auth;

public static class DeviceApiKeyCredentialHelper
{
    /// <summary>Workers run with a persisted device binding, or against the mock remote.</summary>
    public static bool CanRunWorkers(IGatewaySettingsProvider settings, ISecretStore secrets) =>
        settings.GetCurrent().UseMockRemote || GatewayDeviceRegistrationHelper.HasPersistedDeviceBinding(settings, secrets);

    /// <summary>A rejected device key is dropped and the workers pause until the device is registered again.</summary>
    public static void InvalidateCredential(ISecretStore secrets, IGatewayProcessingGate gate)
    {
        secrets.ClearEnvelope();
        gate.Pause();
    }
}
