namespace RalroDex.Core.Remote;

/// <summary>The device API key this install authenticates with, and what it is bound to.</summary>
public sealed record DeviceApiKeyEnvelope(Guid FiscalDeviceId, Guid ApiKeyId, string ApiKey);
