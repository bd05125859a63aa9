/*
 * Declares the calls for reading a device's health and hardware identity and for sending it
 * initialization, receipt and raw XML commands. The three sending calls all return
 * FiscalizeOutcome.
 */
namespace RalroDex.Core;

public interface IAlbeLorClient
{
    Task<DeviceHealthOutcome> GetStatusAsync(CancellationToken cancellationToken = default);
    Task<FiscalHardwareIdentityOutcome> GetHardwareIdentityAsync(CancellationToken cancellationToken = default);
    Task<FiscalizeOutcome> InitializeAsync(string operatorId, string password, CancellationToken cancellationToken = default);
    Task<FiscalizeOutcome> FiscalizeReceiptAsync(FiscalizeRequest request, CancellationToken cancellationToken = default);
    Task<FiscalizeOutcome> ExecuteDeviceCommandAsync(string tfsPath, string requestXml, CancellationToken cancellationToken = default);
}
