namespace RalroDex.Core;

/// <summary>What DALVETEC knows of an API key: whether it is active and the fiscal device it is bound to.</summary>
public sealed record DeviceApiKeyIntrospectResult(bool Active, Guid ApiKeyId, Guid? FiscalDeviceId);
