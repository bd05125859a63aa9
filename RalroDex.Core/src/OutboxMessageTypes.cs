/*
 * Defines three string constants for outbox message types; each value equals its constant's name.
 */
namespace RalroDex.Core;

/// <summary>Allowed <c>message_type</c> values in IPS_OUTBOX.</summary>
public static class OutboxMessageTypes
{
    public const string RemoteStart = "RemoteStart";
    public const string RemoteComplete = "RemoteComplete";
    public const string RemoteFail = "RemoteFail";
}
