/*
 * Registers the device client as the one shared IAlbeLorClient for the whole service container.
 */
using Microsoft.Extensions.DependencyInjection;
using RalroDex.Core;

namespace RalroDex.Device.TorneDor;

public static class DependencyInjection
{
    public static IServiceCollection AddTorneDorDevice(this IServiceCollection services)
    {
        services.AddSingleton<IAlbeLorClient, AlsaNorDeviceClient>();
        return services;
    }
}
