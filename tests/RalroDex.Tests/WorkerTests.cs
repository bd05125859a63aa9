/*
 * Runs the fetch, job and outbox workers against a SQLite store and a fiscal-server fixture, and
 * records remote-queue calls through `gw.Remote`. Most tests use `FetchAndRunAsync` to offer one
 * remote job, fetch it, run it once and read back the stored record. Each test then checks the
 * job's state and error JSON, the outbox messages left due, and what the outbox sync sent. The
 * last test swaps in a real HTTP queue client whose handler always answers 401, to check that a
 * rejected device key clears the credential and pauses the workers.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using RalroDex.Core;
using RalroDex.Core.Remote;
using RalroDex.Infrastructure.Auth;
using RalroDex.Infrastructure.Remote;
using RalroDex.Infrastructure.Sqlite;
using RalroDex.Infrastructure.Workers;

namespace RalroDex.Tests;

/// <summary>Fetch, run and report jobs through the real workers, SQLite file and fiscal-server stand-in.</summary>
public class WorkerTests : IClassFixture<FiscalServerFixture>
{
    // 2.50 × 2 less 10 % plus 1.00 × 3
    public const string ReceiptPayload = """
        {"command":"fiscalize_receipt","command_payload":{"xml":"<RacunZahtjev><StavkeRacuna><RacunStavka><Artikal><Sifra>1</Sifra><Cijena>2.50</Cijena></Artikal><Kolicina>2</Kolicina><Rabat>10</Rabat></RacunStavka><RacunStavka><Sifra>2</Sifra><Cijena>1</Cijena><Kolicina>3</Kolicina></RacunStavka></StavkeRacuna></RacunZahtjev>"}}
        """;

    /// <summary>
    /// Asserts that the worker actually picked a job up, then reads the job back from the
    /// repository.
    /// </summary>
    private static async Task<RalroDex.Core.Models.JobRecord> FetchAndRunAsync(TestGateway gw, string payload)
    {
        gw.Remote.Offer.Add(new RemoteJobDto { RemoteJobId = "r1", Payload = payload });
        await gw.Get<FetchJobsProcessor>().ProcessOnceAsync();
        Assert.True(await gw.Get<JobWorkerProcessor>().ProcessOnceAsync());
        // The test relies on a null state returning the device's jobs in any state, so a
        // succeeded, failed or re-queued job is found.
        var jobs = await gw.Get<IJobRepository>().ListByStateAsync(gw.DeviceId, null!, 10);
        return Assert.Single(jobs);
    }

    [Fact]
    public async Task FetchedJobIsStoredOnceAndAFailedOneIsQueuedAgain()
    {
        using var gw = new TestGateway(FiscalServerFixture.Port);
        gw.Remote.Offer.Add(new RemoteJobDto { RemoteJobId = "r1", Payload = ReceiptPayload });
        var fetch = gw.Get<FetchJobsProcessor>();
        var jobs = gw.Get<IJobRepository>();

        await fetch.ProcessOnceAsync();
        // The remote still offers r1 on the second fetch, but the key built from device id and
        // remote id keeps it to one stored job.
        await fetch.ProcessOnceAsync();

        var job = Assert.Single(await jobs.ListByStateAsync(gw.DeviceId, JobStates.Queued, 10));
        Assert.Equal($"{gw.DeviceId}:r1", job.IdempotencyKey);

        await jobs.MarkFailedWithOutboxAsync(job.JobId, "{}", "r1", "k1");
        // After the job is marked failed, fetching the same remote job again re-queues that
        // record; the count of 1 shows no second job was inserted.
        await fetch.ProcessOnceAsync();

        Assert.Equal(JobStates.Queued, (await jobs.GetAsync(job.JobId))!.State);
        Assert.Equal(1, await jobs.CountByStateAsync(gw.DeviceId, JobStates.Queued));
    }

    [Fact]
    public async Task ReceiptJobSucceedsAndItsStartAndCompletionAreSentAndDeleted()
    {
        using var gw = new TestGateway(FiscalServerFixture.Port);

        var job = await FetchAndRunAsync(gw, ReceiptPayload);

        Assert.Equal(JobStates.Succeeded, job.State);
        var outbox = gw.Get<IOutboxRepository>();
        var due = await outbox.GetDueAsync(DateTimeOffset.UtcNow, 10);
        Assert.Equal([OutboxMessageTypes.RemoteStart, OutboxMessageTypes.RemoteComplete], due.Select(o => o.Type));
        // The items total 2.50 × 2 = 5.00, less 10 % = 4.50, plus 1 × 3 = 3.00, giving 7.50.
        Assert.Contains("\"receiptTotal\":\"7.50\"", due[1].PayloadJson);

        // Both messages are accepted, so the sync returns 2.
        Assert.Equal(2, await gw.Get<OutboxSyncProcessor>().ProcessOnceAsync());

        Assert.Equal(["start", "complete"], gw.Remote.Calls.Select(c => c.Kind));
        var complete = (RemoteCompleteBody)gw.Remote.Calls[1].Body!;
        Assert.Equal("7.50", complete.ReceiptTotal);
        Assert.False(string.IsNullOrEmpty(complete.FiscalReceiptNumber));
        // The completion is sent under the key for the job's first attempt.
        Assert.Equal(DalvetecIdempotencyKey.ForAttempt(job.JobId, 1, "RemoteComplete"), gw.Remote.Calls[1].Key);
        // Nothing is due even a day ahead, so accepted messages were deleted rather than
        // rescheduled.
        Assert.Empty(await outbox.GetDueAsync(DateTimeOffset.UtcNow.AddDays(1), 10));
    }

    [Fact]
    public async Task RetryableFailureIsRequeuedAfterBackoffAndDeadletteredAtMaxAttempts()
    {
        // The fiscal-server port is 1 instead of the fixture's port, and the test expects the call
        // to fail with HTTP_ERROR.
        using var gw = new TestGateway(tfsPort: 1);
        var settings = gw.Settings;
        settings.MaxAttempts = 2;

        var job = await FetchAndRunAsync(gw, ReceiptPayload);

        Assert.Equal(JobStates.Queued, job.State);
        // The retryable failure re-queues the job with NextRunAt about 13 to 15 seconds ahead.
        Assert.InRange(job.NextRunAt!.Value - DateTimeOffset.UtcNow, TimeSpan.FromSeconds(13), TimeSpan.FromSeconds(15));
        Assert.Contains("HTTP_ERROR", job.LastErrorJson);
        // The only job is not due yet, so the worker finds nothing to run.
        Assert.False(await gw.Get<JobWorkerProcessor>().ProcessOnceAsync());

        await using (var c = gw.Get<SqliteDatabase>().OpenConnection())
        {
            await using var cmd = c.CreateCommand();
            // Clearing NextRunAt makes the job due now without waiting out the backoff.
            cmd.CommandText = "UPDATE jobs SET NextRunAt = NULL";
            await cmd.ExecuteNonQueryAsync();
        }

        Assert.True(await gw.Get<JobWorkerProcessor>().ProcessOnceAsync());
        // The second attempt reaches MaxAttempts = 2, so the job is deadlettered instead of
        // re-queued.
        Assert.Equal(JobStates.Deadletter, (await gw.Get<IJobRepository>().GetAsync(job.JobId))!.State);

        await gw.Get<OutboxSyncProcessor>().ProcessOnceAsync();
        var fail = (RemoteFailBody)gw.Remote.Calls.Single(c => c.Kind == "fail").Body!;
        Assert.Equal("HTTP_ERROR", fail.ErrorCode);
        // A deadlettered job is reported as not retryable, even though its error was retryable.
        Assert.False(fail.Retryable);
    }

    [Fact]
    public async Task InvalidPayloadFailsAtOnceAndIsReported()
    {
        using var gw = new TestGateway(FiscalServerFixture.Port);

        var job = await FetchAndRunAsync(gw, """{"command":"print_label"}""");

        Assert.Equal(JobStates.Failed, job.State);
        // An unknown command fails on the first attempt with no retry.
        Assert.Equal(1, job.Attempts);
        await gw.Get<OutboxSyncProcessor>().ProcessOnceAsync();
        var fail = (RemoteFailBody)gw.Remote.Calls.Single(c => c.Kind == "fail").Body!;
        Assert.Equal("INVALID_PAYLOAD", fail.ErrorCode);
        Assert.StartsWith("Unknown fiscal job command 'print_label'", fail.Message);
        Assert.False(fail.Retryable);
    }

    [Fact]
    public async Task RefusedReceiptFailsWithoutRetry()
    {
        using var gw = new TestGateway(FiscalServerFixture.Port);

        // The fiscal server refuses an empty receipt request, and the test expects a Terminal
        // error that is not retried.
        var job = await FetchAndRunAsync(gw, """{"command":"fiscalize_receipt","command_payload":{"xml":"<RacunZahtjev />"}}""");

        Assert.Equal(JobStates.Failed, job.State);
        var error = JsonDocument.Parse(job.LastErrorJson!).RootElement;
        Assert.Equal("ERROR_FISCAL_INVALID", error.GetProperty("code").GetString());
        Assert.Equal("Terminal", error.GetProperty("category").GetString());
    }

    [Fact]
    public async Task OutboxReschedulesWhatIsNotAcceptedAndHoldsTheJobsLaterMessages()
    {
        using var gw = new TestGateway(FiscalServerFixture.Port);
        // The remote refuses every message, so the sync reports 0 accepted.
        gw.Remote.Accept = false;
        await FetchAndRunAsync(gw, ReceiptPayload);
        var outbox = gw.Get<IOutboxRepository>();

        Assert.Equal(0, await gw.Get<OutboxSyncProcessor>().ProcessOnceAsync());

        // Only start was sent, which shows that a job's later messages wait until its earlier ones
        // are accepted.
        Assert.Equal(["start"], gw.Remote.Calls.Select(c => c.Kind));
        Assert.Equal([OutboxMessageTypes.RemoteComplete], (await outbox.GetDueAsync(DateTimeOffset.UtcNow, 10)).Select(o => o.Type));
        var later = await outbox.GetDueAsync(DateTimeOffset.UtcNow.AddSeconds(6), 10);
        // Six seconds ahead, start is due again with one attempt, and complete is still first in
        // line with none.
        Assert.Equal([1, 0], later.Select(o => o.Attempts));
    }

    [Fact]
    public async Task RejectedDeviceKeyClearsTheCredentialAndPausesTheWorkers()
    {
        // Every request to this handler gets 401 Unauthorized.
        var handler = new FakeHttpHandler(_ => new HttpResponseMessage(HttpStatusCode.Unauthorized));
        using var gw = new TestGateway(FiscalServerFixture.Port, s => s.AddSingleton<IRemoteQueueClient>(sp =>
            new RemoteQueueHttpClient(sp.GetRequiredService<IGatewaySettingsProvider>(), sp.GetRequiredService<ISecretStore>(), new HttpClient(handler))));
        var secrets = gw.Get<ISecretStore>();
        var gate = gw.Get<IGatewayProcessingGate>();
        // The envelope is kept so it can be restored for the outbox half of the test.
        var envelope = secrets.TryLoadEnvelope()!;

        await Assert.ThrowsAsync<DeviceApiKeyUnauthorizedException>(() => gw.Get<FetchJobsProcessor>().ProcessOnceAsync());

        Assert.Equal("Bearer device-key", handler.Requests[0].Headers.Authorization!.ToString());
        Assert.True(gate.IsPaused);
        Assert.Null(secrets.TryLoadEnvelope());
        Assert.False(DeviceApiKeyCredentialHelper.CanRunWorkers(gw.Get<IGatewaySettingsProvider>(), secrets));

        // The credential is restored and the gate resumed, so the outbox sync runs and meets the
        // same 401.
        secrets.SaveEnvelope(envelope);
        gate.Resume();
        var jobs = gw.Get<IJobRepository>();
        var now = DateTimeOffset.UtcNow;
        await jobs.TryInsertJobIgnoreAsync(new RalroDex.Core.Models.JobRecord
        {
            JobId = "j1", RemoteJobId = "r1", DeviceId = gw.DeviceId, IdempotencyKey = "k", State = JobStates.Queued,
            PayloadJson = "{}", CreatedAt = now, UpdatedAt = now
        });
        // Marking the job failed queues a fail message for the sync to send.
        await jobs.MarkFailedWithOutboxAsync("j1", "{}", "r1", "k1");

        await Assert.ThrowsAsync<DeviceApiKeyUnauthorizedException>(() => gw.Get<OutboxSyncProcessor>().ProcessOnceAsync());

        Assert.True(gate.IsPaused);
        Assert.Null(secrets.TryLoadEnvelope());
        // The unsent fail message stays due, so the report is not lost when the key is rejected.
        Assert.Single(await gw.Get<IOutboxRepository>().GetDueAsync(DateTimeOffset.UtcNow, 10));
    }
}
