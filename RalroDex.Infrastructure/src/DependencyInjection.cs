/*
 * Registers the gateway's infrastructure services with the container after making sure the gateway
 * root folder exists. Stores, named HTTP clients, payload mappers, queue clients, the SQLite
 * database with its repositories, the processing gate and the three worker processors are added as
 * singletons, so within one container the processors share a single gate, database and set of
 * repositories.
 */
using Microsoft.Extensions.DependencyInjection;
using RalroDex.Core;
using RalroDex.Infrastructure.Auth;
using RalroDex.Infrastructure.Config;
using RalroDex.Infrastructure.Fiscal;
using RalroDex.Infrastructure.Payload;
using RalroDex.Infrastructure.Remote;
using RalroDex.Infrastructure.Secrets;
using RalroDex.Infrastructure.Sqlite;
using RalroDex.Infrastructure.Workers;
using RalroDex.Shared;

namespace RalroDex.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddRalroDexInfrastructure(this IServiceCollection services)
    {
        GatewayPaths.EnsureRootExists();

        services.AddSingleton<IGatewaySettingsProvider, FileGatewaySettingsProvider>();
        services.AddSingleton<ISecretStore, DpapiSecretStore>();
        services.AddSingleton<IUserSessionStore, DpapiUserSessionStore>();
        services.AddSingleton<IGatewayUserSessionGate, GatewayUserSessionGate>();
        // Named client with automatic decompression of every supported encoding and a 60-second
        // timeout; the fiscal devices client below is configured the same way.
        services
            .AddHttpClient("DalvetecAuthHttpClient")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.All
            })
            .ConfigureHttpClient(c => c.Timeout = TimeSpan.FromSeconds(60));
        services.AddSingleton<IDalvetecAuthClient, DalvetecAuthHttpClient>();
        services
            .AddHttpClient("DalvetecFiscalDevicesHttpClient")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.All
            })
            .ConfigureHttpClient(c => c.Timeout = TimeSpan.FromSeconds(60));
        services.AddSingleton<IDalvetecFiscalDevicesClient, DalvetecFiscalDevicesHttpClient>();

        services.AddSingleton<IJobPayloadMapper, DefaultJobPayloadMapper>();
        services.AddSingleton<IFiscalJobCommandMapper, FiscalJobCommandMapper>();
        services.AddSingleton<MockRemoteQueueClient>();
        services.AddSingleton<RemoteQueueHttpClient>();
        // The mock and HTTP queue clients are registered under their concrete types, while callers
        // asking for the queue interface get the switching client.
        services.AddSingleton<IRemoteQueueClient, SwitchingRemoteQueueClient>();

        // The factory runs once, on first resolution, and migrates the schema before any
        // repository receives the instance.
        services.AddSingleton(_ =>
        {
            var d = new SqliteDatabase(GatewayPaths.DatabasePath);
            d.Migrate();
            return d;
        });
        services.AddSingleton<IDeviceRepository, SqliteDeviceRepository>();
        services.AddSingleton<IJobRepository, SqliteJobRepository>();
        services.AddSingleton<IOutboxRepository, SqliteOutboxRepository>();

        services.AddSingleton<IGatewayProcessingGate, GatewayProcessingGate>();
        services.AddSingleton<FetchJobsProcessor>();
        services.AddSingleton<JobWorkerProcessor>();
        services.AddSingleton<OutboxSyncProcessor>();

        return services;
    }
}
