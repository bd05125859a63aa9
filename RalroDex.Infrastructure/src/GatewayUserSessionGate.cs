using RalroDex.Core;

namespace RalroDex.Infrastructure;

/// <summary>Whether a DALVETEC user is signed in on this install; starts from the stored session.</summary>
public sealed class GatewayUserSessionGate : IGatewayUserSessionGate
{
    private volatile bool _authenticated;

    public GatewayUserSessionGate(IUserSessionStore sessionStore)
    {
        _authenticated = sessionStore.Read() is not null;
    }

    public bool IsAuthenticated => _authenticated;

    public void SetAuthenticated(bool value) => _authenticated = value;
}
