/*
 * Builds the service container, turns Ctrl+C into cancellation of one shared token, and dispatches
 * on the arguments. The register path signs the user in, reads the fiscal hardware identity,
 * reuses or registers the matching device, mints a device key and checks it with DALVETEC, then
 * persists the binding and the enrolled identity. The run path repairs the job store once, then
 * runs the fetch, worker, outbox and health loops side by side until the token is cancelled.
 * HealthCheck keeps a count of consecutive failed status checks between its passes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RalroDex.Core;
using RalroDex.Core.Remote;
using RalroDex.Device.TorneDor;
using RalroDex.Infrastructure;
using RalroDex.Infrastructure.Auth;
using RalroDex.Infrastructure.Config;
using RalroDex.Infrastructure.Workers;

// The gateway's start: "register <email> <password>" binds this install to its fiscal device;
// without arguments the workers run until Ctrl+C.
using var provider = new ServiceCollection()
    .AddLogging(b => b.AddSimpleConsole(o => o.SingleLine = true).AddFilter("System.Net.Http", LogLevel.Warning))
    .AddRalroDexInfrastructure()
    .AddTorneDorDevice()
    .BuildServiceProvider();
var log = provider.GetRequiredService<ILoggerFactory>().CreateLogger("RalroDex.Gateway");
using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) =>
{
    // Cancelling the event keeps the process alive, so the loops see the cancelled token and
    // return, and the using declarations for the provider and the token source still dispose on
    // the way out.
    e.Cancel = true;
    stop.Cancel();
};

// List patterns: exactly three elements starting with "register" register the device, an empty
// array runs the loops, and anything else (such as "register a@b" with two elements) prints usage
// and exits with 2.
switch (args)
{
    case ["register", var email, var password]:
        return await RegisterAsync(provider, log, email, password, stop.Token);
    case []:
        await RunAsync(provider, log, stop.Token);
        return 0;
    default:
        Console.Error.WriteLine("usage: RalroDex.Gateway [register <email> <password>]");
        return 2;
}

static async Task<int> RegisterAsync(IServiceProvider sp, ILogger log, string email, string password, CancellationToken ct)
{
    // The cast needs the concrete file provider because its Save method is passed as the save
    // delegate below; any other registered implementation throws InvalidCastException here.
    var settings = (FileGatewaySettingsProvider)sp.GetRequiredService<IGatewaySettingsProvider>();
    var secrets = sp.GetRequiredService<ISecretStore>();
    var fiscal = sp.GetRequiredService<IDalvetecFiscalDevicesClient>();
    try
    {
        // Sign-in comes first, and the session is stored and the gate marked authenticated before
        // any fiscal-device call below.
        sp.GetRequiredService<IUserSessionStore>().Write(await sp.GetRequiredService<IDalvetecAuthClient>().LoginAsync(email, password, ct));
        sp.GetRequiredService<IGatewayUserSessionGate>().SetAuthenticated(true);

        var outcome = await sp.GetRequiredService<IAlbeLorClient>().GetHardwareIdentityAsync(ct);
        // Any outcome that is not Ok, of whatever kind, ends registration with exit code 1.
        if (outcome is not FiscalHardwareIdentityOutcome.Ok { Identity: var identity })
        {
            log.LogError("The fiscal device gave no full identity (IBFM, FM, factory id); it cannot be registered.");
            return 1;
        }

        // A device already listed with the same IBFM, FM signature and factory id keeps its Id,
        // and no register call is made; only when none matches is a new device registered.
        var known = (await fiscal.ListDevicesAsync(ct)).FirstOrDefault(d =>
            d.Ibfm == identity.Ibfm && d.FmSignature == identity.FmSignature && d.FactoryId == identity.FactoryId);
        var deviceId = known?.Id ?? (await fiscal.RegisterDeviceAsync(identity, ct)).DeviceId;
        var key = await fiscal.MintDeviceApiKeyAsync(deviceId, ct);
        // The new key is checked before anything is saved, so an inactive key or one without a
        // fiscal device leaves the settings and secrets untouched.
        var introspected = await fiscal.IntrospectApiKeyAsync(key.ApiKey, ct);
        if (!introspected.Active || introspected.FiscalDeviceId is not { } fiscalDeviceId)
        {
            log.LogError("DALVETEC reports the new device key as not active for a fiscal device.");
            return 1;
        }

        // The binding uses the device id reported by introspection, not deviceId from above.
        GatewayDeviceRegistrationHelper.PersistDeviceApiKeyBinding(settings, secrets,
            new DeviceApiKeyEnvelope(fiscalDeviceId, key.ApiKeyId, key.ApiKey), settings.Save);
        GatewayHeartbeatIdentity.PersistEnrolled(settings, identity, settings.Save);
        log.LogInformation("Registered fiscal device {DeviceId} ({Ibfm}); this install now works its jobs.", fiscalDeviceId, identity.Ibfm);
        return 0;
    }
    catch (DalvetecAuthException ex)
    {
        log.LogError("Sign-in failed: {Message}", ex.UserMessage);
    }
    catch (DalvetecFiscalDevicesException ex)
    {
        log.LogError("Device registration failed: {Message}", ex.UserMessage);
    }

    // Reached only after one of the two caught exceptions; any other exception propagates out of
    // RegisterAsync.
    return 1;
}

static async Task RunAsync(IServiceProvider sp, ILogger log, CancellationToken ct)
{
    var settings = sp.GetRequiredService<IGatewaySettingsProvider>();
    var jobs = sp.GetRequiredService<IJobRepository>();
    // The three repairs are awaited in order, once, before any loop starts.
    await jobs.RepairSucceededMissingOutboxAsync(ct);
    await jobs.RepairFailedMissingOutboxAsync(ct);
    await jobs.RepairProcessingMissingStartOutboxAsync(ct);

    var fetch = sp.GetRequiredService<FetchJobsProcessor>();
    var worker = sp.GetRequiredService<JobWorkerProcessor>();
    var outbox = sp.GetRequiredService<OutboxSyncProcessor>();
    var health = new HealthCheck(sp);
    log.LogInformation("Gateway running on data root {Root}; Ctrl+C stops it.", RalroDex.Shared.GatewayPaths.RootDirectory);

    // All four loops share ct, so WhenAll completes only after every loop has returned on
    // cancellation.
    await Task.WhenAll(
        LoopAsync("fetch", s => TimeSpan.FromSeconds(s.FetchIntervalSeconds), c => fetch.ProcessOnceAsync(c)),
        LoopAsync("worker", s => TimeSpan.FromMilliseconds(s.WorkerPollIntervalMs), c => worker.ProcessOnceAsync(c)),
        LoopAsync("outbox", s => TimeSpan.FromMilliseconds(s.OutboxPollIntervalMs), c => outbox.ProcessOnceAsync(c)),
        LoopAsync("health", s => TimeSpan.FromSeconds(s.HealthIntervalSeconds), health.RunOnceAsync));

    // Each loop runs one pass, then waits its interval; a pass that throws is logged and the loop goes on.
    async Task LoopAsync(string name, Func<GatewaySettings, TimeSpan> interval, Func<CancellationToken, Task> pass)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await pass(ct);
                // The interval is read from the settings on each pass, so a changed value applies
                // at the next wait; because the wait follows the pass, the period is the pass time
                // plus the interval.
                await Task.Delay(interval(settings.GetCurrent()), ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only a cancellation caused by ct ends the loop; an OperationCanceledException
                // while ct is still live falls to the general handler and is logged.
                return;
            }
            catch (Exception ex)
            {
                log.LogError(ex, "The {Loop} pass failed", name);
                // ContinueWith swallows the cancellation of this back-off delay, so Ctrl+C here
                // does not throw out of the catch block; the while condition then ends the loop.
                await Task.Delay(interval(settings.GetCurrent()), ct).ContinueWith(_ => { });
            }
        }
    }
}

/// <summary>
/// Device health every HealthIntervalSeconds: HealthFailureThreshold failures in a row mark the
/// device degraded for DegradedCooldownSeconds; then a heartbeat with the local health status.
/// </summary>
sealed class HealthCheck(IServiceProvider sp)
{
    private readonly IGatewaySettingsProvider _settings = sp.GetRequiredService<IGatewaySettingsProvider>();
    private readonly IAlbeLorClient _device = sp.GetRequiredService<IAlbeLorClient>();
    private readonly IDeviceRepository _devices = sp.GetRequiredService<IDeviceRepository>();
    private readonly IDalvetecFiscalDevicesClient _fiscal = sp.GetRequiredService<IDalvetecFiscalDevicesClient>();
    /// <summary>
    /// Consecutive failed status checks, kept between passes of this one instance.
    /// </summary>
    private int _failures;

    public async Task RunOnceAsync(CancellationToken ct)
    {
        var s = _settings.GetCurrent();
        // Without a parsable DeviceId in the settings, no status is checked and no heartbeat is
        // sent.
        if (!Guid.TryParse(s.DeviceId, out var deviceId))
            return;

        var status = await _device.GetStatusAsync(ct) is DeviceHealthOutcome.Ok ? "Ok" : "Error";
        await _devices.UpdateHealthAsync(s.DeviceId, status, ct);
        // With a threshold of 3: Error, Error, Ok resets the count to 0; three Errors in a row set
        // the device degraded until now plus the cooldown and reset the count, so three more are
        // needed before it is set again. A threshold of zero or less sets it on every pass.
        _failures = status == "Ok" ? 0 : _failures + 1;
        if (_failures >= s.HealthFailureThreshold)
        {
            await _devices.SetDegradedUntilAsync(s.DeviceId, DateTimeOffset.UtcNow.AddSeconds(s.DegradedCooldownSeconds), ct);
            _failures = 0;
        }

        // A heartbeat goes out only when an identity resolves, and it carries the status from this
        // pass.
        var identity = GatewayHeartbeatIdentity.TryResolve(await _device.GetHardwareIdentityAsync(ct), s);
        if (identity is not null)
            await _fiscal.HeartbeatAsync(deviceId, identity, status, ct);
    }
}
