/*
 * Mutable settings object, read through IGatewaySettingsProvider and changed by helpers that
 * modify the returned instance and pass it to a save callback. DeviceId and the Enrolled fields
 * default to empty strings, and TryResolve treats a blank stored factory id as missing.
 */
namespace RalroDex.Core;

public sealed class GatewaySettings
{
    public bool AllowProcessingWithoutRemote { get; set; }
    public bool UseMockRemote { get; set; }
    public string? TfsXmlCommandDirectory { get; set; }
    public string? TfsXmlResponseDirectory { get; set; }
    public bool SpawnTfsProcess { get; set; }
    public string? TfsExecutablePath { get; set; }

    /// <summary>GUID of the fiscal device.</summary>
    public string DeviceId { get; set; } = string.Empty;

    /// <summary>Enrolled IBFM4 token.</summary>
    public string EnrolledIbfm { get; set; } = string.Empty;

    /// <summary>Enrolled FM6 CRC.</summary>
    public string EnrolledFmSignature { get; set; } = string.Empty;

    /// <summary>Enrolled factory id.</summary>
    public string EnrolledFactoryId { get; set; } = string.Empty;

    public string DalvetecApiBaseUrl { get; set; } = string.Empty;
    public string RemoteBaseUrl { get; set; } = string.Empty;

    public string ComPort { get; set; } = "COM3";
    /// <summary>
    /// Units follow the names: FetchIntervalSeconds 3 means three seconds, WorkerPollIntervalMs 500
    /// means half a second.
    /// </summary>
    public int FetchIntervalSeconds { get; set; } = 3;
    public int HealthIntervalSeconds { get; set; } = 60;
    public int WorkerPollIntervalMs { get; set; } = 500;
    public int MaxAttempts { get; set; } = 3;
    public int LeaseDurationSeconds { get; set; } = 120;
    public bool MinimizeToTrayOnClose { get; set; } = true;

    public string TfsHost { get; set; } = "127.0.0.1";
    public int TfsPort { get; set; } = 8085;
    public int OutboxPollIntervalMs { get; set; } = 1000;
    public int HealthFailureThreshold { get; set; } = 3;
    /// <summary>
    /// The default of 300 seconds is five minutes.
    /// </summary>
    public int DegradedCooldownSeconds { get; set; } = 300;
}
