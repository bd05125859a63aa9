namespace RalroDex.Core;

/// <summary>Допустимі <c>message_type</c> у IPS_OUTBOX.</summary>
public static class OutboxMessageTypes
{
    public const string RemoteStart = "RemoteStart";
    public const string RemoteComplete = "RemoteComplete";
    public const string RemoteFail = "RemoteFail";
}
