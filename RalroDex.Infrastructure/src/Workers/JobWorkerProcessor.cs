/*
 * Runs one job for the configured device per call. After the same credential, pause, device and
 * remote checks as fetching, it releases stale leases, skips a degraded device, leases the next
 * job and sends its mapped command to the fiscal device client. The outcome is recorded through
 * the job repository together with an outbox entry keyed per attempt. Success stores a result
 * record, and a bad payload or non-retryable error fails the job. A retryable error either
 * deadletters the job at the attempt limit or requeues it after a backoff delay. Returns false
 * when nothing was leased and true once a leased job was handled.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RalroDex.Core;
using RalroDex.Core.Models;
using RalroDex.Infrastructure.Auth;
using RalroDex.Infrastructure.Payload;
using RalroDex.Shared;

namespace RalroDex.Infrastructure.Workers;

public sealed class JobWorkerProcessor
{
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly IGatewaySettingsProvider _settingsProvider;
    private readonly ISecretStore _secrets;
    private readonly IGatewayProcessingGate _gate;
    private readonly IJobRepository _jobs;
    private readonly IDeviceRepository _devices;
    private readonly IAlbeLorClient _deviceClient;
    private readonly IFiscalJobCommandMapper _commandMapper;
    private readonly ILogger<JobWorkerProcessor> _logger;
    /// <summary>
    /// Identifies this process as lease holder, for example "HOST1:4242", so leases taken by other
    /// processes or machines carry a different owner.
    /// </summary>
    private readonly string _lockOwner;

    public JobWorkerProcessor(
        IGatewaySettingsProvider settingsProvider,
        ISecretStore secrets,
        IGatewayProcessingGate gate,
        IJobRepository jobs,
        IDeviceRepository devices,
        IAlbeLorClient deviceClient,
        IFiscalJobCommandMapper commandMapper,
        ILogger<JobWorkerProcessor> logger)
    {
        _settingsProvider = settingsProvider;
        _secrets = secrets;
        _gate = gate;
        _jobs = jobs;
        _devices = devices;
        _deviceClient = deviceClient;
        _commandMapper = commandMapper;
        _logger = logger;
        _lockOwner = $"{Environment.MachineName}:{Environment.ProcessId}";
    }

    /// <returns>True if a job was processed (success or failure recorded).</returns>
    public async Task<bool> ProcessOnceAsync(CancellationToken cancellationToken = default)
    {
        var s = _settingsProvider.GetCurrent();
        if (!DeviceApiKeyCredentialHelper.CanRunWorkers(_settingsProvider, _secrets))
            return false;

        if (_gate.IsPaused)
            return false;
        if (string.IsNullOrWhiteSpace(s.DeviceId))
            return false;
        if (!s.AllowProcessingWithoutRemote
            && string.IsNullOrWhiteSpace(DalvetecApiBaseResolver.Resolve(s))
            && !s.UseMockRemote)
            return false;

        // Runs before acquiring, so jobs held by leases that are stale at this moment are released
        // for this or later passes.
        await _jobs.ReleaseStaleProcessingLeasesAsync(DateTimeOffset.UtcNow, cancellationToken);

        var dev = await _devices.GetAsync(s.DeviceId, cancellationToken);
        if (dev?.DegradedUntil is { } degr && degr > DateTimeOffset.UtcNow)
            return false;

        // Lease length is at least 30 seconds: a setting of 10 gives 30, and 120 gives 120.
        var lease = TimeSpan.FromSeconds(Math.Max(30, s.LeaseDurationSeconds));
        var job = await _jobs.TryAcquireLeaseAsync(s.DeviceId, _lockOwner, lease, DateTimeOffset.UtcNow, cancellationToken);
        if (job is null)
            return false;

        FiscalDeviceCommandRequest deviceRequest;
        try
        {
            var envelope = FiscalJobEnvelopeParser.Parse(job.PayloadJson);
            deviceRequest = _commandMapper.Map(envelope);
            _logger.LogInformation("Job {JobId} command {Command} → TFS /{Path}",
                job.JobId, envelope.Command, deviceRequest.TfsPath);
        }
        catch (Exception ex)
        {
            // Any parse or mapping exception fails the job without retry; the "payload" suffix
            // keeps this outbox key apart from a device-failure key for the same attempt.
            _logger.LogWarning(ex, "Invalid payload for job {JobId}", job.JobId);
            var errJson = JsonSerializer.Serialize(new DeviceError
            {
                Category = "Validation",
                Code = "INVALID_PAYLOAD",
                Message = ex.Message,
                Retryable = false
            }, JsonOpts);
            await _jobs.MarkFailedWithOutboxAsync(
                job.JobId,
                errJson,
                job.RemoteJobId,
                DalvetecIdempotencyKey.ForAttempt(job.JobId, job.Attempts, OutboxMessageTypes.RemoteFail, "payload"),
                cancellationToken);
            return true;
        }

        var outcome = await _deviceClient.ExecuteDeviceCommandAsync(
            deviceRequest.TfsPath, deviceRequest.RequestXml, cancellationToken);

        if (outcome is FiscalizeOutcome.Success ok)
        {
            // Only the raw XML response is kept, wrapped as {"raw": ...}, for the result record.
            var rawJson = JsonSerializer.Serialize(new { raw = ok.Result.RawResponseXml }, JsonOpts);
            var result = new ResultRecord
            {
                JobId = job.JobId,
                FiscalReceiptNumber = ok.Result.FiscalReceiptNumber,
                FiscalDateTime = ok.Result.FiscalDateTime,
                ReceiptTotal = ok.Result.ReceiptTotal,
                RawResponseJson = rawJson,
                CreatedAt = DateTimeOffset.UtcNow
            };
            await _jobs.MarkSucceededWithResultAsync(job.JobId, result, job.RemoteJobId,
                DalvetecIdempotencyKey.ForAttempt(job.JobId, job.Attempts, OutboxMessageTypes.RemoteComplete), cancellationToken);
            _logger.LogInformation("Job {JobId} succeeded via /{Path}", job.JobId, deviceRequest.TfsPath);
        }
        else if (outcome is FiscalizeOutcome.Failure fail)
        {
            var errJson = JsonSerializer.Serialize(fail.Error, JsonOpts);
            // Non-retryable errors fail at once, whatever the attempt count.
            if (!fail.Error.Retryable)
            {
                await _jobs.MarkFailedWithOutboxAsync(job.JobId, errJson, job.RemoteJobId,
                    DalvetecIdempotencyKey.ForAttempt(job.JobId, job.Attempts, OutboxMessageTypes.RemoteFail), cancellationToken);
            }
            else if (job.Attempts >= s.MaxAttempts)
            {
                // Retryable but out of attempts: with MaxAttempts 5, Attempts 5 is deadlettered
                // while Attempts 4 is requeued; the "dead" suffix separates this outbox key from
                // the plain failure key.
                await _jobs.MarkDeadletterWithOutboxAsync(job.JobId, errJson, job.RemoteJobId,
                    DalvetecIdempotencyKey.ForAttempt(job.JobId, job.Attempts, OutboxMessageTypes.RemoteFail, "dead"), cancellationToken);
                _logger.LogWarning("Job {JobId} deadlettered after max attempts", job.JobId);
            }
            else
            {
                // The delay comes from the attempt count, and the job becomes runnable again at
                // now plus that delay.
                var delay = Backoff.ForAttempt(job.Attempts);
                var next = DateTimeOffset.UtcNow + delay;
                await _jobs.RequeueForRetryAsync(job.JobId, next, errJson, cancellationToken);
                _logger.LogWarning("Job {JobId} requeued (attempt {Attempt}): [{Code}] {Message}",
                    job.JobId, job.Attempts, fail.Error.Code, fail.Error.Message);
            }
        }

        // Also reached when the outcome is neither success nor failure, in which case nothing is
        // recorded.
        return true;
    }
}
