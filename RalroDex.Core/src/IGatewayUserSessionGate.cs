/*
 * Holds whether the user session is authenticated, set through SetAuthenticated.
 */
namespace RalroDex.Core;

public interface IGatewayUserSessionGate
{
    bool IsAuthenticated { get; }

    void SetAuthenticated(bool value);
}
