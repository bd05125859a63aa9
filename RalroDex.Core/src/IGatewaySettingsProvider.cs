/*
 * Supplies the current GatewaySettings object through GetCurrent.
 */
namespace RalroDex.Core;

public interface IGatewaySettingsProvider
{
    GatewaySettings GetCurrent();
}
