namespace RalroDex.Infrastructure.Auth;

/// <summary>DALVETEC rejected (401/403) or this install lacks the device API key.</summary>
public sealed class DeviceApiKeyUnauthorizedException : Exception
{
    public DeviceApiKeyUnauthorizedException(string message)
        : base(message)
    {
    }
}
