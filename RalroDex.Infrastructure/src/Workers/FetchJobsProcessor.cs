/*
 * Pulls jobs offered by the remote queue for the configured device and stores each one as a queued
 * local job. Each pass first checks credentials, device id, pause state, remote availability and
 * the device's degraded window, and returns quietly if any check fails. When an insert returns
 * false, the processor instead tries to reactivate a Failed or Deadletter job with the re-offered
 * payload. A rejected device API key invalidates the credential through the shared gate and
 * rethrows.
 */
using Microsoft.Extensions.Logging;
using RalroDex.Core;
using RalroDex.Core.Models;
using RalroDex.Core.Remote;
using RalroDex.Infrastructure.Auth;

namespace RalroDex.Infrastructure.Workers;

public sealed class FetchJobsProcessor
{
    private readonly IGatewaySettingsProvider _settingsProvider;
    private readonly ISecretStore _secrets;
    private readonly IGatewayProcessingGate _gate;
    private readonly IRemoteQueueClient _remote;
    private readonly IDeviceRepository _devices;
    private readonly IJobRepository _jobs;
    private readonly ILogger<FetchJobsProcessor> _logger;

    public FetchJobsProcessor(
        IGatewaySettingsProvider settingsProvider,
        ISecretStore secrets,
        IGatewayProcessingGate gate,
        IRemoteQueueClient remote,
        IDeviceRepository devices,
        IJobRepository jobs,
        ILogger<FetchJobsProcessor> logger)
    {
        _settingsProvider = settingsProvider;
        _secrets = secrets;
        _gate = gate;
        _remote = remote;
        _devices = devices;
        _jobs = jobs;
        _logger = logger;
    }

    public async Task ProcessOnceAsync(CancellationToken cancellationToken = default)
    {
        var s = _settingsProvider.GetCurrent();
        if (!DeviceApiKeyCredentialHelper.CanRunWorkers(_settingsProvider, _secrets))
            return;

        if (string.IsNullOrWhiteSpace(s.DeviceId))
            return;

        // Runs before the pause and remote checks, so the device row is written on every pass that
        // has credentials and a device id.
        await EnsureDeviceRowAsync(s, cancellationToken);

        if (_gate.IsPaused)
            return;
        // Passes when processing without a remote is allowed, an API base resolves, or the mock
        // remote is on; otherwise the pass ends.
        if (!s.AllowProcessingWithoutRemote
            && string.IsNullOrWhiteSpace(DalvetecApiBaseResolver.Resolve(s))
            && !s.UseMockRemote)
            return;

        var devSnap = await _devices.GetAsync(s.DeviceId, cancellationToken);
        // A degraded window still in the future skips the pass, for example DegradedUntil ten
        // minutes from now; a missing device or a past window continues.
        if (devSnap?.DegradedUntil is { } degr && degr > DateTimeOffset.UtcNow)
            return;

        try
        {
            var batch = await _remote.AcquireJobsAsync(s.DeviceId, 25, cancellationToken);
            foreach (var dto in batch)
            {
                if (string.IsNullOrWhiteSpace(dto.RemoteJobId) || dto.Payload is null)
                    continue;

                // Device and remote ids are joined by a colon, so "dev1" and "r42" give
                // "dev1:r42".
                var idemp = $"{s.DeviceId}:{dto.RemoteJobId}";
                var now = DateTimeOffset.UtcNow;
                var job = new JobRecord
                {
                    JobId = Guid.NewGuid().ToString("N"),
                    RemoteJobId = dto.RemoteJobId,
                    DeviceId = s.DeviceId,
                    IdempotencyKey = idemp,
                    State = JobStates.Queued,
                    Attempts = 0,
                    NextRunAt = null,
                    LockedUntil = null,
                    LockOwner = null,
                    PayloadJson = dto.Payload,
                    LastErrorJson = null,
                    CreatedAt = now,
                    UpdatedAt = now
                };
                var inserted = await _jobs.TryInsertJobIgnoreAsync(job, cancellationToken);
                if (inserted)
                {
                    _logger.LogInformation("Queued remote job {RemoteJobId} as {JobId}", dto.RemoteJobId, job.JobId);
                    continue;
                }

                var reactivated = await _jobs.TryRequeueFailedOrDeadletterOnReofferAsync(
                    s.DeviceId, dto.RemoteJobId, dto.Payload, cancellationToken);
                if (reactivated)
                    _logger.LogInformation(
                        "Requeued Failed/Deadletter job for re-offered remote {RemoteJobId}", dto.RemoteJobId);
            }
        }
        catch (DeviceApiKeyUnauthorizedException)
        {
            _logger.LogError("Device API key rejected by DALVETEC — clearing envelope and pausing workers");
            DeviceApiKeyCredentialHelper.InvalidateCredential(_secrets, _gate);
            // Rethrown so the caller sees the failure after the credential is cleared; other
            // exceptions are not caught here.
            throw;
        }
    }

    private async Task EnsureDeviceRowAsync(GatewaySettings s, CancellationToken ct)
    {
        // A blank COM port setting falls back to "COM3".
        await _devices.UpsertAsync(new DeviceRecord
        {
            DeviceId = s.DeviceId,
            ComPort = string.IsNullOrWhiteSpace(s.ComPort) ? "COM3" : s.ComPort,
            VendorProfile = null,
            IsEnabled = true,
            LastHealthAt = null,
            LastHealthStatus = null,
            DegradedUntil = null
        }, ct);
    }
}
