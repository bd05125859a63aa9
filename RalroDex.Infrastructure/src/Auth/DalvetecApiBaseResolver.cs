using RalroDex.Core;

namespace RalroDex.Infrastructure.Auth;

public static class DalvetecApiBaseResolver
{
    /// <summary>
    /// The legacy RemoteBaseUrl when set, else DalvetecApiBaseUrl, without a trailing slash; null
    /// when both are blank.
    /// </summary>
    public static string? Resolve(GatewaySettings settings)
    {
        var url = !string.IsNullOrWhiteSpace(settings.RemoteBaseUrl) ? settings.RemoteBaseUrl : settings.DalvetecApiBaseUrl;
        return string.IsNullOrWhiteSpace(url) ? null : url.Trim().TrimEnd('/');
    }
}
