/*
 * Identifier returned when a fiscal device is registered.
 */
namespace RalroDex.Core;

public sealed record FiscalDeviceRegisterResult(Guid DeviceId);
