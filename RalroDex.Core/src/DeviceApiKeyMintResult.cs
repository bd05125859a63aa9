namespace RalroDex.Core;

/// <summary>A new device API key; the key itself is shown only once, at minting.</summary>
public sealed record DeviceApiKeyMintResult(Guid ApiKeyId, string ApiKey);
