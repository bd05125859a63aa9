/*
 * Runs one delivery pass over the outbox. It returns 0 without reading anything unless the device
 * credential lets workers run and the gate is not paused. Otherwise it takes up to 50 due
 * messages, turns each payload into the matching remote call in SendAsync, and deletes or
 * reschedules each message by the outcome. Failures are tracked per JobId within the pass. A
 * rejected device key ends the pass after the credential is invalidated.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RalroDex.Core;
using RalroDex.Infrastructure.Auth;
using RalroDex.Shared;

namespace RalroDex.Infrastructure.Workers;

/// <summary>
/// Sends the due outbox messages (job start, completion, failure) to the remote queue with their
/// idempotency keys: a message sent is deleted, one that was not is rescheduled with
/// <see cref="Backoff"/>, and a job's later messages wait for its earlier ones.
/// </summary>
public sealed class OutboxSyncProcessor
{
    /// <summary>
    /// CamelCase names match the stored error JSON when it is read into DeviceError.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly IGatewaySettingsProvider _settingsProvider;
    private readonly ISecretStore _secrets;
    private readonly IGatewayProcessingGate _gate;
    private readonly IOutboxRepository _outbox;
    private readonly IRemoteQueueClient _remote;
    private readonly ILogger<OutboxSyncProcessor> _logger;

    public OutboxSyncProcessor(
        IGatewaySettingsProvider settingsProvider,
        ISecretStore secrets,
        IGatewayProcessingGate gate,
        IOutboxRepository outbox,
        IRemoteQueueClient remote,
        ILogger<OutboxSyncProcessor> logger)
    {
        _settingsProvider = settingsProvider;
        _secrets = secrets;
        _gate = gate;
        _outbox = outbox;
        _remote = remote;
        _logger = logger;
    }

    /// <returns>How many messages were sent.</returns>
    public async Task<int> ProcessOnceAsync(CancellationToken cancellationToken = default)
    {
        if (!DeviceApiKeyCredentialHelper.CanRunWorkers(_settingsProvider, _secrets) || _gate.IsPaused)
            return 0;

        var sent = 0;
        // Holds the JobIds whose message failed in this pass. For example, if a job's start
        // message fails, its complete message later in the same batch is skipped and left
        // untouched.
        var waiting = new HashSet<string>();
        foreach (var message in await _outbox.GetDueAsync(DateTimeOffset.UtcNow, 50, cancellationToken))
        {
            if (waiting.Contains(message.JobId))
                continue;

            bool ok;
            try
            {
                ok = await SendAsync(message.Type, message.PayloadJson, message.IdempotencyKey, cancellationToken);
            }
            catch (DeviceApiKeyUnauthorizedException)
            {
                _logger.LogError("Device API key rejected by DALVETEC — clearing envelope and pausing workers");
                DeviceApiKeyCredentialHelper.InvalidateCredential(_secrets, _gate);
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
            {
                _logger.LogWarning("Outbox {Type} for job {JobId} not sent: {Message}", message.Type, message.JobId, ex.Message);
                ok = false;
            }

            if (ok)
            {
                await _outbox.DeleteAsync(message.OutboxId, cancellationToken);
                sent++;
                continue;
            }

            waiting.Add(message.JobId);
            // Backoff gets the attempt count read before ScheduleRetryAsync adds one, so a message
            // never retried passes its stored count, which the column defaults to 0.
            await _outbox.ScheduleRetryAsync(message.OutboxId, DateTimeOffset.UtcNow + Backoff.ForAttempt(message.Attempts), cancellationToken);
        }

        return sent;
    }

    /// <summary>
    /// Parses the stored payload and picks the remote call by message type. A missing or non-string
    /// remoteJobId is sent as an empty string. An unknown type gives false, so that message is
    /// rescheduled and never deleted.
    /// </summary>
    private Task<bool> SendAsync(string type, string payloadJson, string idempotencyKey, CancellationToken ct)
    {
        using var doc = JsonDocument.Parse(payloadJson);
        var p = doc.RootElement;
        var remoteJobId = Str(p, "remoteJobId") ?? "";
        switch (type)
        {
            case OutboxMessageTypes.RemoteStart:
                return _remote.PostStartAsync(remoteJobId, idempotencyKey, ct);
            case OutboxMessageTypes.RemoteComplete:
                return _remote.PostCompleteAsync(remoteJobId, idempotencyKey, new RemoteCompleteBody
                {
                    FiscalReceiptNumber = Str(p, "fiscalReceiptNumber"),
                    FiscalDateTime = Str(p, "fiscalDateTime"),
                    ReceiptTotal = Str(p, "receiptTotal"),
                    RawResponseSnapshot = Str(p, "rawResponseSnapshot")
                }, ct);
            case OutboxMessageTypes.RemoteFail:
                // The job's error is stored as DeviceError JSON; a dead-lettered job is not retryable remotely.
                var error = JsonSerializer.Deserialize<DeviceError?>(Str(p, "error") is { Length: > 2 } e ? e : "null", JsonOpts);
                var deadletter = p.TryGetProperty("deadletter", out var d) && d.ValueKind == JsonValueKind.True;
                // Retryable is true only when the recorded error says so and the job is not
                // dead-lettered; with no recorded error it is false.
                return _remote.PostFailAsync(remoteJobId, idempotencyKey, new RemoteFailBody
                {
                    ErrorCode = error?.Code ?? "UNKNOWN",
                    Message = error?.Message ?? "The job failed without a recorded error.",
                    Retryable = error is { Retryable: true } && !deadletter
                }, ct);
            default:
                _logger.LogWarning("Unknown outbox message type {Type}", type);
                return Task.FromResult(false);
        }
    }

    /// <summary>
    /// An absent property and a non-string value, such as a number, both give null.
    /// </summary>
    private static string? Str(JsonElement o, string name) =>
        o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
}
