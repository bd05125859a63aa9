/*
 * Declares the remote device-management calls: list devices, register one from its hardware
 * identity, mint, introspect and revoke API keys, and send heartbeats.
 */
namespace RalroDex.Core;

public interface IDalvetecFiscalDevicesClient
{
    Task<IReadOnlyList<FiscalDeviceListItem>> ListDevicesAsync(CancellationToken cancellationToken = default);
    Task<FiscalDeviceRegisterResult> RegisterDeviceAsync(FiscalHardwareIdentity identity, CancellationToken cancellationToken = default);
    Task<DeviceApiKeyMintResult> MintDeviceApiKeyAsync(Guid deviceId, CancellationToken cancellationToken = default);
    Task<DeviceApiKeyIntrospectResult> IntrospectApiKeyAsync(string apiKey, CancellationToken cancellationToken = default);
    /// <summary>
    /// Revocation takes the key's Guid id, whereas introspection takes the key string itself.
    /// </summary>
    Task RevokeApiKeyAsync(Guid apiKeyId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Identifies the device by both its Guid and its hardware identity. The local health status is
    /// optional and defaults to null.
    /// </summary>
    Task HeartbeatAsync(Guid deviceId, FiscalHardwareIdentity identity, string? localHealthStatus = null, CancellationToken cancellationToken = default);
}
