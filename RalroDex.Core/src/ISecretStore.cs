/*
 * Reads the device key, loads, saves or clears an optional API-key envelope, and reports legacy
 * secrets stored without one.
 */
using RalroDex.Core.Remote;

namespace RalroDex.Core;

public interface ISecretStore
{
    string ReadDeviceKey();
    DeviceApiKeyEnvelope? TryLoadEnvelope();
    void SaveEnvelope(DeviceApiKeyEnvelope? envelope);
    void ClearEnvelope();
    bool HasLegacySecretsWithoutEnvelope();
}
