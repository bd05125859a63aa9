namespace RalroDex.Core;

/// <summary>
/// Default DALVETEC API origin for this release.
/// Legacy persisted <see cref="GatewaySettings.RemoteBaseUrl"/> remains optional legacy remote-mediator mode.
/// </summary>
public static class BuildConfiguredEndpoints
{
    /// <summary>
    /// Used as the default for DalvetecApiBaseUrl, independent of RemoteBaseUrl.
    /// </summary>
    public const string DalvetecApiBaseUrl = "https://api.dalvetec-backend.example";
}
