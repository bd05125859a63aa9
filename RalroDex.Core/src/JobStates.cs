/*
 * Defines the five string constants used as local job states; each value equals its constant's
 * name.
 */
namespace RalroDex.Core;

/// <summary>Local states of IPS_QUEUE.</summary>
public static class JobStates
{
    public const string Queued = "Queued";
    public const string Processing = "Processing";
    public const string Succeeded = "Succeeded";
    public const string Failed = "Failed";
    public const string Deadletter = "Deadletter";
}
