/*
 * Stores fetch jobs and their outbox messages in SQLite, so that each job state change and the
 * outbox row announcing it can be written in one transaction. TryAcquireLeaseAsync moves a Queued
 * job to Processing and records a RemoteStart message. MarkSucceededWithResultAsync,
 * MarkFailedWithOutboxAsync and MarkDeadletterWithOutboxAsync end a job and record a
 * RemoteComplete or RemoteFail message. The three Repair methods add outbox rows for jobs whose
 * state lacks the matching message, and the requeue methods return jobs to Queued. Timestamps are
 * stored as UTC round-trip strings from F and read back with P, so SQL compares them as text.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using RalroDex.Core;
using RalroDex.Core.Models;

namespace RalroDex.Infrastructure.Sqlite;

/// <summary>
/// SQLite-backed job store; a state change and its outbox write happen in the same transaction.
/// </summary>
public sealed class SqliteJobRepository : IJobRepository
{
    /// <summary>
    /// Gives a fresh connection for each call; no connection or transaction is kept between method
    /// calls.
    /// </summary>
    private readonly SqliteDatabase _db;

    public SqliteJobRepository(SqliteDatabase db) => _db = db;

    /// <summary>
    /// Returns true when the row was inserted and false when INSERT OR IGNORE skipped it because of
    /// a constraint conflict, so callers can tell a new job from a duplicate offer.
    /// </summary>
    public async Task<bool> TryInsertJobIgnoreAsync(JobRecord job, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            INSERT OR IGNORE INTO jobs (JobId, RemoteJobId, DeviceId, IdempotencyKey, State, Attempts, NextRunAt, LockedUntil, LockOwner, PayloadJson, LastErrorJson, CreatedAt, UpdatedAt)
            VALUES ($jid, $rid, $did, $ik, $st, $at, $nra, $lu, $lo, $pj, $le, $ca, $ua)
            """;
        // The parameter names set by AddJobParams must match the $ placeholders in the statement
        // above one for one.
        AddJobParams(cmd, job);
        // An ignored insert reports 0 affected rows, which gives false.
        var rows = await cmd.ExecuteNonQueryAsync(cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// Claims the oldest eligible Queued job for a device and returns its reloaded record, or null
    /// when none is eligible or another caller changed it first.
    /// </summary>
    public async Task<JobRecord?> TryAcquireLeaseAsync(
        string deviceId,
        string lockOwner,
        TimeSpan leaseDuration,
        DateTimeOffset utcNow,
        CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        // The select, the lease update, the attempt read-back and the RemoteStart insert run in
        // this one transaction, so a committed lease always has its start message.
        await using var tx = c.BeginTransaction();

        string? jobId;
        await using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            // Eligible means Queued, with no NextRunAt or one already reached, and with no live
            // lease; the oldest CreatedAt wins. Because F always writes fixed-width UTC text,
            // comparing with <= matches time order.
            cmd.CommandText = """
                SELECT JobId FROM jobs
                WHERE DeviceId = $d AND State = $queued
                  AND (NextRunAt IS NULL OR NextRunAt <= $now)
                  AND (LockedUntil IS NULL OR LockedUntil <= $now)
                ORDER BY CreatedAt
                LIMIT 1
                """;
            cmd.Parameters.AddWithValue("$d", deviceId);
            cmd.Parameters.AddWithValue("$queued", JobStates.Queued);
            cmd.Parameters.AddWithValue("$now", F(utcNow));
            jobId = (string?)await cmd.ExecuteScalarAsync(cancellationToken);
        }

        // Nothing is eligible: the transaction has done nothing, so committing it just closes it.
        if (jobId is null)
        {
            await tx.CommitAsync(cancellationToken);
            return null;
        }

        // For example, a 30 second lease taken at time T gives LockedUntil = T + 30 s.
        var until = utcNow.Add(leaseDuration);
        await using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            // The State = Queued guard repeats the select's check, so the update touches no row if
            // the job left Queued between the two statements.
            cmd.CommandText = """
                UPDATE jobs SET
                  State = $proc,
                  LockedUntil = $lu,
                  LockOwner = $lo,
                  UpdatedAt = $u,
                  Attempts = Attempts + 1
                WHERE JobId = $jid AND State = $queued
                """;
            cmd.Parameters.AddWithValue("$proc", JobStates.Processing);
            cmd.Parameters.AddWithValue("$lu", F(until));
            cmd.Parameters.AddWithValue("$lo", lockOwner);
            cmd.Parameters.AddWithValue("$u", F(utcNow));
            cmd.Parameters.AddWithValue("$jid", jobId);
            cmd.Parameters.AddWithValue("$queued", JobStates.Queued);
            var n = await cmd.ExecuteNonQueryAsync(cancellationToken);
            // No row changed, so the job is not leased; rolling back keeps the transaction from
            // writing anything.
            if (n == 0)
            {
                await tx.RollbackAsync(cancellationToken);
                return null;
            }
        }

        // Reads the job's remote id inside the same transaction for the RemoteStart payload.
        var remoteJobId = await GetRemoteJobIdAsync(c, tx, jobId, cancellationToken);
        int attemptIndex;
        // Reads Attempts after the increment above, so a job that had 2 attempts yields
        // attemptIndex 3 for this lease.
        await using (var attNum = c.CreateCommand())
        {
            attNum.Transaction = tx;
            attNum.CommandText = "SELECT Attempts FROM jobs WHERE JobId = $jid";
            attNum.Parameters.AddWithValue("$jid", jobId);
            var attVal = await attNum.ExecuteScalarAsync(cancellationToken);
            attemptIndex = Convert.ToInt32(attVal);
        }

        // This random value becomes the OutboxId of the start row; the idempotency key comes from
        // dalvetecKey instead.
        var startKey = Guid.NewGuid().ToString("N");
        // The key is built from the job id, the post-increment attempt count and the RemoteStart
        // type.
        var dalvetecKey = DalvetecIdempotencyKey.ForAttempt(jobId, attemptIndex, OutboxMessageTypes.RemoteStart);
        await using (var oIns = c.CreateCommand())
        {
            oIns.Transaction = tx;
            oIns.CommandText = """
                INSERT INTO outbox (OutboxId, JobId, Type, PayloadJson, IdempotencyKey, Attempts, NextRunAt, CreatedAt, UpdatedAt)
                VALUES ($oid, $jid, $typ, $pj, $ik, 0, NULL, $ca, $ua)
                """;
            oIns.Parameters.AddWithValue("$oid", startKey);
            oIns.Parameters.AddWithValue("$jid", jobId);
            oIns.Parameters.AddWithValue("$typ", OutboxMessageTypes.RemoteStart);
            // With JsonOpts the payload is {"remoteJobId":...}; a null remoteJobId would be left
            // out entirely.
            oIns.Parameters.AddWithValue("$pj", JsonSerializer.Serialize(new { remoteJobId }, JsonOpts));
            oIns.Parameters.AddWithValue("$ik", dalvetecKey);
            oIns.Parameters.AddWithValue("$ca", F(utcNow));
            oIns.Parameters.AddWithValue("$ua", F(utcNow));
            await oIns.ExecuteNonQueryAsync(cancellationToken);
        }

        await tx.CommitAsync(cancellationToken);
        // Reloads on a new connection after the commit, so the caller sees the new State,
        // LockedUntil, LockOwner and Attempts.
        return await GetAsync(jobId, cancellationToken);
    }

    /// <summary>
    /// Puts Processing jobs whose lease ended strictly before utcNow back in Queued for all devices
    /// at once and clears the lock; Attempts and NextRunAt stay as they are and no outbox row is
    /// written.
    /// </summary>
    public async Task ReleaseStaleProcessingLeasesAsync(DateTimeOffset utcNow, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE jobs SET
              State = $q,
              LockedUntil = NULL,
              LockOwner = NULL,
              UpdatedAt = $now
            WHERE State = $p AND LockedUntil IS NOT NULL AND LockedUntil < $now
            """;
        cmd.Parameters.AddWithValue("$q", JobStates.Queued);
        cmd.Parameters.AddWithValue("$p", JobStates.Processing);
        cmd.Parameters.AddWithValue("$now", F(utcNow));
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// COUNT(*) arrives as a 64-bit integer, so it is converted; a device with no jobs in that
    /// state gives 0.
    /// </summary>
    public async Task<int> CountByStateAsync(string deviceId, string state, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM jobs WHERE DeviceId = $d AND State = $s";
        cmd.Parameters.AddWithValue("$d", deviceId);
        cmd.Parameters.AddWithValue("$s", state);
        return Convert.ToInt32(await cmd.ExecuteScalarAsync(cancellationToken));
    }

    /// <summary>List, also without a state, latest <c>UpdatedAt</c> first.</summary>
    public async Task<IReadOnlyList<JobRecord>> ListByStateAsync(
        string deviceId,
        string? state,
        int take,
        CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        // Without a state every job of the device is listed; with one only that state is. Both
        // queries return columns in the order ReadJob expects.
        cmd.CommandText = state is null
            ? """
              SELECT JobId, RemoteJobId, DeviceId, IdempotencyKey, State, Attempts, NextRunAt, LockedUntil, LockOwner, PayloadJson, LastErrorJson, CreatedAt, UpdatedAt
              FROM jobs WHERE DeviceId = $d ORDER BY UpdatedAt DESC LIMIT $t
              """
            : """
              SELECT JobId, RemoteJobId, DeviceId, IdempotencyKey, State, Attempts, NextRunAt, LockedUntil, LockOwner, PayloadJson, LastErrorJson, CreatedAt, UpdatedAt
              FROM jobs WHERE DeviceId = $d AND State = $s ORDER BY UpdatedAt DESC LIMIT $t
              """;
        cmd.Parameters.AddWithValue("$d", deviceId);
        // LIMIT caps the result, so take = 20 returns at most the 20 most recently updated jobs.
        cmd.Parameters.AddWithValue("$t", take);
        if (state is not null)
        {
            cmd.Parameters.AddWithValue("$s", state);
        }

        var list = new List<JobRecord>();
        await using var r = await cmd.ExecuteReaderAsync(cancellationToken);
        while (await r.ReadAsync(cancellationToken))
        {
            list.Add(ReadJob(r));
        }

        return list;
    }

    /// <summary>
    /// Returns null when no row has this JobId.
    /// </summary>
    public async Task<JobRecord?> GetAsync(string jobId, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT JobId, RemoteJobId, DeviceId, IdempotencyKey, State, Attempts, NextRunAt, LockedUntil, LockOwner, PayloadJson, LastErrorJson, CreatedAt, UpdatedAt
            FROM jobs WHERE JobId = $jid
            """;
        cmd.Parameters.AddWithValue("$jid", jobId);
        await using var r = await cmd.ExecuteReaderAsync(cancellationToken);
        if (!await r.ReadAsync(cancellationToken))
        {
            return null;
        }

        return ReadJob(r);
    }

    /// <summary>
    /// Stores the job's result, marks the job Succeeded with its lease and last error cleared, and
    /// queues a RemoteComplete outbox message, all in one transaction.
    /// </summary>
    public async Task MarkSucceededWithResultAsync(
        string jobId,
        ResultRecord result,
        string remoteJobId,
        string outboxCompleteIdempotencyKey,
        CancellationToken cancellationToken = default)
    {
        // One timestamp is used for the job's UpdatedAt and the outbox row's CreatedAt and
        // UpdatedAt, so they match exactly.
        var utcNow = DateTimeOffset.UtcNow;
        await using var c = _db.OpenConnection();
        await using var tx = c.BeginTransaction();
        await using (var insRes = c.CreateCommand())
        {
            insRes.Transaction = tx;
            // INSERT OR REPLACE swaps out a results row that conflicts on a unique constraint, so
            // calling this again for the same result overwrites it instead of failing.
            insRes.CommandText = """
                INSERT OR REPLACE INTO results (JobId, FiscalReceiptNumber, FiscalDateTime, ReceiptTotal, RawResponseJson, CreatedAt)
                VALUES ($jid, $frn, $fdt, $tot, $raw, $ca)
                """;
            insRes.Parameters.AddWithValue("$jid", result.JobId);
            // Optional result fields become DBNull so their columns get SQL NULL.
            insRes.Parameters.AddWithValue("$frn", (object?)result.FiscalReceiptNumber ?? DBNull.Value);
            insRes.Parameters.AddWithValue("$fdt", (object?)result.FiscalDateTime ?? DBNull.Value);
            insRes.Parameters.AddWithValue("$tot", (object?)result.ReceiptTotal ?? DBNull.Value);
            insRes.Parameters.AddWithValue("$raw", result.RawResponseJson);
            insRes.Parameters.AddWithValue("$ca", F(result.CreatedAt));
            await insRes.ExecuteNonQueryAsync(cancellationToken);
        }

        await using (var upd = c.CreateCommand())
        {
            upd.Transaction = tx;
            // The update matches on JobId alone, so it applies whatever the job's current state or
            // LockOwner.
            upd.CommandText = """
                UPDATE jobs SET State = $s, LockedUntil = NULL, LockOwner = NULL, UpdatedAt = $u, LastErrorJson = NULL
                WHERE JobId = $jid
                """;
            upd.Parameters.AddWithValue("$s", JobStates.Succeeded);
            upd.Parameters.AddWithValue("$u", F(utcNow));
            upd.Parameters.AddWithValue("$jid", jobId);
            await upd.ExecuteNonQueryAsync(cancellationToken);
        }

        await using (var ins = c.CreateCommand())
        {
            ins.Transaction = tx;
            ins.CommandText = """
                INSERT INTO outbox (OutboxId, JobId, Type, PayloadJson, IdempotencyKey, Attempts, NextRunAt, CreatedAt, UpdatedAt)
                VALUES ($oid, $jid, $typ, $pj, $ik, 0, NULL, $ca, $ua)
                """;
            ins.Parameters.AddWithValue("$oid", Guid.NewGuid().ToString("N"));
            ins.Parameters.AddWithValue("$jid", jobId);
            ins.Parameters.AddWithValue("$typ", OutboxMessageTypes.RemoteComplete);
            // The payload copies the stored result; because JsonOpts skips nulls, missing fiscal
            // fields are left out of the JSON and names are camel-cased, such as
            // rawResponseSnapshot.
            ins.Parameters.AddWithValue("$pj", JsonSerializer.Serialize(new RemoteCompletePayload
            {
                RemoteJobId = remoteJobId,
                FiscalReceiptNumber = result.FiscalReceiptNumber,
                FiscalDateTime = result.FiscalDateTime,
                ReceiptTotal = result.ReceiptTotal,
                RawResponseSnapshot = result.RawResponseJson
            }, JsonOpts));
            // The caller supplies this key, unlike the lease path, which builds its own.
            ins.Parameters.AddWithValue("$ik", outboxCompleteIdempotencyKey);
            ins.Parameters.AddWithValue("$ca", F(utcNow));
            ins.Parameters.AddWithValue("$ua", F(utcNow));
            await ins.ExecuteNonQueryAsync(cancellationToken);
        }

        // Until the commit none of the three writes is visible; a failure before it leaves the
        // job, result and outbox unchanged.
        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Marks the job Failed with its error stored and its lease cleared, and queues a RemoteFail
    /// outbox message in the same transaction.
    /// </summary>
    public async Task MarkFailedWithOutboxAsync(string jobId, string lastErrorJson, string remoteJobId, string outboxFailIdempotencyKey, CancellationToken cancellationToken = default)
    {
        var utcNow = DateTimeOffset.UtcNow;
        await using var c = _db.OpenConnection();
        await using var tx = c.BeginTransaction();
        await using (var upd = c.CreateCommand())
        {
            upd.Transaction = tx;
            upd.CommandText = """
                UPDATE jobs SET State = $s, LockedUntil = NULL, LockOwner = NULL, UpdatedAt = $u, LastErrorJson = $le
                WHERE JobId = $jid
                """;
            upd.Parameters.AddWithValue("$s", JobStates.Failed);
            upd.Parameters.AddWithValue("$u", F(utcNow));
            // The error is stored as given; the job's Attempts and NextRunAt are left unchanged.
            upd.Parameters.AddWithValue("$le", lastErrorJson);
            upd.Parameters.AddWithValue("$jid", jobId);
            await upd.ExecuteNonQueryAsync(cancellationToken);
        }

        await using (var ins = c.CreateCommand())
        {
            ins.Transaction = tx;
            ins.CommandText = """
                INSERT INTO outbox (OutboxId, JobId, Type, PayloadJson, IdempotencyKey, Attempts, NextRunAt, CreatedAt, UpdatedAt)
                VALUES ($oid, $jid, $typ, $pj, $ik, 0, NULL, $ca, $ua)
                """;
            ins.Parameters.AddWithValue("$oid", Guid.NewGuid().ToString("N"));
            ins.Parameters.AddWithValue("$jid", jobId);
            ins.Parameters.AddWithValue("$typ", OutboxMessageTypes.RemoteFail);
            // The error is a string property, so in the payload it appears as a quoted JSON string
            // under "error", not as a nested object.
            ins.Parameters.AddWithValue("$pj", JsonSerializer.Serialize(new { remoteJobId, error = lastErrorJson }, JsonOpts));
            ins.Parameters.AddWithValue("$ik", outboxFailIdempotencyKey);
            ins.Parameters.AddWithValue("$ca", F(utcNow));
            ins.Parameters.AddWithValue("$ua", F(utcNow));
            await ins.ExecuteNonQueryAsync(cancellationToken);
        }

        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Returns a job to Queued for a later automatic retry; NextRunAt keeps TryAcquireLeaseAsync
    /// from picking it up before that time. No state check is made and no outbox row is written.
    /// </summary>
    public async Task RequeueForRetryAsync(string jobId, DateTimeOffset nextRunAt, string? lastErrorJson, CancellationToken cancellationToken = default)
    {
        var utcNow = DateTimeOffset.UtcNow;
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE jobs SET
              State = $q,
              NextRunAt = $nra,
              LastErrorJson = $le,
              LockedUntil = NULL,
              LockOwner = NULL,
              UpdatedAt = $u
            WHERE JobId = $jid
            """;
        cmd.Parameters.AddWithValue("$q", JobStates.Queued);
        // Once nextRunAt is reached, the job can be leased again at the next call.
        cmd.Parameters.AddWithValue("$nra", F(nextRunAt));
        cmd.Parameters.AddWithValue("$le", lastErrorJson);
        cmd.Parameters.AddWithValue("$u", F(utcNow));
        cmd.Parameters.AddWithValue("$jid", jobId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Returns only a Failed job to Queued, eligible at once, with its error cleared; a job in any
    /// other state is left as it is.
    /// </summary>
    public async Task ManualRetryAsync(string jobId, CancellationToken cancellationToken = default)
    {
        var utcNow = DateTimeOffset.UtcNow;
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE jobs SET State = $q, NextRunAt = NULL, LastErrorJson = NULL, LockedUntil = NULL, LockOwner = NULL, UpdatedAt = $u
            WHERE JobId = $jid AND State = $f
            """;
        cmd.Parameters.AddWithValue("$q", JobStates.Queued);
        cmd.Parameters.AddWithValue("$f", JobStates.Failed);
        cmd.Parameters.AddWithValue("$u", F(utcNow));
        cmd.Parameters.AddWithValue("$jid", jobId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Moves the job to Deadletter from any state without writing an outbox message, and keeps its
    /// LastErrorJson.
    /// </summary>
    public async Task ManualDeadletterAsync(string jobId, CancellationToken cancellationToken = default)
    {
        var utcNow = DateTimeOffset.UtcNow;
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE jobs SET State = $dl, LockedUntil = NULL, LockOwner = NULL, UpdatedAt = $u
            WHERE JobId = $jid
            """;
        cmd.Parameters.AddWithValue("$dl", JobStates.Deadletter);
        cmd.Parameters.AddWithValue("$u", F(utcNow));
        cmd.Parameters.AddWithValue("$jid", jobId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Like MarkFailedWithOutboxAsync, except that the state becomes Deadletter and the RemoteFail
    /// payload carries deadletter = true.
    /// </summary>
    public async Task MarkDeadletterWithOutboxAsync(
        string jobId,
        string lastErrorJson,
        string remoteJobId,
        string outboxFailIdempotencyKey,
        CancellationToken cancellationToken = default)
    {
        var utcNow = DateTimeOffset.UtcNow;
        await using var c = _db.OpenConnection();
        await using var tx = c.BeginTransaction();
        await using (var upd = c.CreateCommand())
        {
            upd.Transaction = tx;
            upd.CommandText = """
                UPDATE jobs SET State = $s, LockedUntil = NULL, LockOwner = NULL, UpdatedAt = $u, LastErrorJson = $le
                WHERE JobId = $jid
                """;
            upd.Parameters.AddWithValue("$s", JobStates.Deadletter);
            upd.Parameters.AddWithValue("$u", F(utcNow));
            upd.Parameters.AddWithValue("$le", lastErrorJson);
            upd.Parameters.AddWithValue("$jid", jobId);
            await upd.ExecuteNonQueryAsync(cancellationToken);
        }

        await using (var ins = c.CreateCommand())
        {
            ins.Transaction = tx;
            ins.CommandText = """
                INSERT INTO outbox (OutboxId, JobId, Type, PayloadJson, IdempotencyKey, Attempts, NextRunAt, CreatedAt, UpdatedAt)
                VALUES ($oid, $jid, $typ, $pj, $ik, 0, NULL, $ca, $ua)
                """;
            ins.Parameters.AddWithValue("$oid", Guid.NewGuid().ToString("N"));
            ins.Parameters.AddWithValue("$jid", jobId);
            ins.Parameters.AddWithValue("$typ", OutboxMessageTypes.RemoteFail);
            // The payload marks the dead-letter case with deadletter: true;
            // RepairFailedMissingOutboxAsync builds the same shape.
            ins.Parameters.AddWithValue("$pj", JsonSerializer.Serialize(new
            {
                remoteJobId,
                error = lastErrorJson,
                deadletter = true
            }, JsonOpts));
            ins.Parameters.AddWithValue("$ik", outboxFailIdempotencyKey);
            ins.Parameters.AddWithValue("$ca", F(utcNow));
            ins.Parameters.AddWithValue("$ua", F(utcNow));
            await ins.ExecuteNonQueryAsync(cancellationToken);
        }

        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// For <c>Succeeded</c> jobs that have no <see cref="OutboxMessageTypes.RemoteComplete"/> outbox row, adds the missing completion.
    /// </summary>
    public async Task RepairSucceededMissingOutboxAsync(CancellationToken cancellationToken = default)
    {
        // Runs without a transaction: each missing message is inserted by its own statement, so a
        // failure part way leaves earlier inserts in place, and a later run skips those jobs
        // through NOT EXISTS.
        await using var c = _db.OpenConnection();
        await using var sel = c.CreateCommand();
        // The inner join with results means a Succeeded job with no results row is not repaired
        // here.
        sel.CommandText = """
            SELECT j.JobId, j.RemoteJobId, j.Attempts, r.FiscalReceiptNumber, r.FiscalDateTime, r.ReceiptTotal, r.RawResponseJson
            FROM jobs j
            INNER JOIN results r ON r.JobId = j.JobId
            WHERE j.State = $s
              AND NOT EXISTS (
                SELECT 1 FROM outbox o WHERE o.JobId = j.JobId AND o.Type = $rc
              )
            """;
        sel.Parameters.AddWithValue("$s", JobStates.Succeeded);
        sel.Parameters.AddWithValue("$rc", OutboxMessageTypes.RemoteComplete);
        var rows = new List<(string jobId, string remoteJobId, int attempts, string? frn, string? fdt, string? tot, string raw)>();
        // All rows are read into memory and the reader is closed before any insert, so the inserts
        // do not run while the query is still open on this connection.
        await using (var r = await sel.ExecuteReaderAsync(cancellationToken))
        {
            while (await r.ReadAsync(cancellationToken))
            {
                rows.Add((
                    r.GetString(0), r.GetString(1), r.GetInt32(2),
                    r.IsDBNull(3) ? null : r.GetString(3),
                    r.IsDBNull(4) ? null : r.GetString(4),
                    r.IsDBNull(5) ? null : r.GetString(5),
                    r.GetString(6)));
            }
        }

        var utcNow = DateTimeOffset.UtcNow;
        foreach (var x in rows)
        {
            await using var ins = c.CreateCommand();
            ins.CommandText = """
                INSERT INTO outbox (OutboxId, JobId, Type, PayloadJson, IdempotencyKey, Attempts, NextRunAt, CreatedAt, UpdatedAt)
                VALUES ($oid, $jid, $typ, $pj, $ik, 0, NULL, $ca, $ua)
                """;
            ins.Parameters.AddWithValue("$oid", Guid.NewGuid().ToString("N"));
            ins.Parameters.AddWithValue("$jid", x.jobId);
            ins.Parameters.AddWithValue("$typ", OutboxMessageTypes.RemoteComplete);
            ins.Parameters.AddWithValue("$pj", JsonSerializer.Serialize(new RemoteCompletePayload
            {
                RemoteJobId = x.remoteJobId,
                FiscalReceiptNumber = x.frn,
                FiscalDateTime = x.fdt,
                ReceiptTotal = x.tot,
                RawResponseSnapshot = x.raw
            }, JsonOpts));
            // The repair key adds "repair" to the job id, current Attempts and type, so it is
            // built differently from a key supplied to MarkSucceededWithResultAsync.
            ins.Parameters.AddWithValue("$ik", DalvetecIdempotencyKey.ForAttempt(x.jobId, x.attempts, OutboxMessageTypes.RemoteComplete, "repair"));
            ins.Parameters.AddWithValue("$ca", F(utcNow));
            ins.Parameters.AddWithValue("$ua", F(utcNow));
            await ins.ExecuteNonQueryAsync(cancellationToken);
        }
    }

    /// <summary>For <c>Failed</c>/<c>Deadletter</c> jobs that have no <see cref="OutboxMessageTypes.RemoteFail"/> outbox row (the same logic as <see cref="RepairSucceededMissingOutboxAsync"/>).</summary>
    public async Task RepairFailedMissingOutboxAsync(CancellationToken cancellationToken = default)
    {
        // Like the success repair, this runs without a transaction and reads all rows before
        // inserting.
        await using var c = _db.OpenConnection();
        await using var sel = c.CreateCommand();
        // Failed and Deadletter jobs are both covered; no join is needed, since the payload uses
        // only the jobs table.
        sel.CommandText = """
            SELECT j.JobId, j.RemoteJobId, j.Attempts, j.State, j.LastErrorJson
            FROM jobs j
            WHERE j.State IN ($f, $dl)
              AND NOT EXISTS (
                SELECT 1 FROM outbox o WHERE o.JobId = j.JobId AND o.Type = $rf
              )
            """;
        sel.Parameters.AddWithValue("$f", JobStates.Failed);
        sel.Parameters.AddWithValue("$dl", JobStates.Deadletter);
        sel.Parameters.AddWithValue("$rf", OutboxMessageTypes.RemoteFail);
        var rows = new List<(string jobId, string remoteJobId, int attempts, string state, string? lastErr)>();
        await using (var r = await sel.ExecuteReaderAsync(cancellationToken))
        {
            while (await r.ReadAsync(cancellationToken))
            {
                rows.Add((
                    r.GetString(0),
                    r.GetString(1),
                    r.GetInt32(2),
                    r.GetString(3),
                    r.IsDBNull(4) ? null : r.GetString(4)));
            }
        }

        var utcNow = DateTimeOffset.UtcNow;
        foreach (var x in rows)
        {
            await using var ins = c.CreateCommand();
            ins.CommandText = """
                INSERT INTO outbox (OutboxId, JobId, Type, PayloadJson, IdempotencyKey, Attempts, NextRunAt, CreatedAt, UpdatedAt)
                VALUES ($oid, $jid, $typ, $pj, $ik, 0, NULL, $ca, $ua)
                """;
            ins.Parameters.AddWithValue("$oid", Guid.NewGuid().ToString("N"));
            ins.Parameters.AddWithValue("$jid", x.jobId);
            ins.Parameters.AddWithValue("$typ", OutboxMessageTypes.RemoteFail);
            // The stored state decides the deadletter flag, so a Failed job gets false and a
            // Deadletter job gets true.
            var deadLetter = x.state == JobStates.Deadletter;
            // A missing LastErrorJson becomes the text "{}", so the error property is always
            // present.
            ins.Parameters.AddWithValue(
                "$pj",
                JsonSerializer.Serialize(
                    new { remoteJobId = x.remoteJobId, error = x.lastErr ?? "{}", deadletter = deadLetter }, JsonOpts));
            ins.Parameters.AddWithValue("$ik", DalvetecIdempotencyKey.ForAttempt(x.jobId, x.attempts, OutboxMessageTypes.RemoteFail, "repair"));
            ins.Parameters.AddWithValue("$ca", F(utcNow));
            ins.Parameters.AddWithValue("$ua", F(utcNow));
            await ins.ExecuteNonQueryAsync(cancellationToken);
        }
    }

    /// <summary>
    /// For <c>Processing</c> jobs that have no <see cref="OutboxMessageTypes.RemoteStart"/> outbox row, adds the missing start message.
    /// </summary>
    public async Task RepairProcessingMissingStartOutboxAsync(CancellationToken cancellationToken = default)
    {
        // Finds Processing jobs that have no RemoteStart message and inserts one for each, each by
        // its own statement.
        await using var c = _db.OpenConnection();
        await using var sel = c.CreateCommand();
        sel.CommandText = """
            SELECT j.JobId, j.RemoteJobId, j.Attempts
            FROM jobs j
            WHERE j.State = $p
              AND NOT EXISTS (
                SELECT 1 FROM outbox o WHERE o.JobId = j.JobId AND o.Type = $rs
              )
            """;
        sel.Parameters.AddWithValue("$p", JobStates.Processing);
        sel.Parameters.AddWithValue("$rs", OutboxMessageTypes.RemoteStart);
        var rows = new List<(string jobId, string remoteJobId, int attempts)>();
        await using (var r = await sel.ExecuteReaderAsync(cancellationToken))
        {
            while (await r.ReadAsync(cancellationToken))
            {
                rows.Add((r.GetString(0), r.GetString(1), r.GetInt32(2)));
            }
        }

        var utcNow = DateTimeOffset.UtcNow;
        foreach (var x in rows)
        {
            await using var ins = c.CreateCommand();
            ins.CommandText = """
                INSERT INTO outbox (OutboxId, JobId, Type, PayloadJson, IdempotencyKey, Attempts, NextRunAt, CreatedAt, UpdatedAt)
                VALUES ($oid, $jid, $typ, $pj, $ik, 0, NULL, $ca, $ua)
                """;
            ins.Parameters.AddWithValue("$oid", Guid.NewGuid().ToString("N"));
            ins.Parameters.AddWithValue("$jid", x.jobId);
            ins.Parameters.AddWithValue("$typ", OutboxMessageTypes.RemoteStart);
            ins.Parameters.AddWithValue(
                "$pj",
                JsonSerializer.Serialize(new { remoteJobId = x.remoteJobId }, JsonOpts));
            // The key uses the job's current Attempts, which already counts the lease that set
            // Processing.
            ins.Parameters.AddWithValue("$ik", DalvetecIdempotencyKey.ForAttempt(x.jobId, x.attempts, OutboxMessageTypes.RemoteStart, "repair"));
            ins.Parameters.AddWithValue("$ca", F(utcNow));
            ins.Parameters.AddWithValue("$ua", F(utcNow));
            await ins.ExecuteNonQueryAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Puts a <c>Failed</c>/<c>Deadletter</c> job back in the queue when the same <c>deviceId:remoteJobId</c> arrives again.
    /// </summary>
    public async Task<bool> TryRequeueFailedOrDeadletterOnReofferAsync(
        string deviceId,
        string remoteJobId,
        string? payloadJson,
        CancellationToken cancellationToken = default)
    {
        // Moves a Failed or Deadletter job back to Queued when the same remote job is offered
        // again, and reports whether a row changed.
        var utcNow = DateTimeOffset.UtcNow;
        // The lookup key is the device id and remote job id joined by a colon, such as "dev1:r9";
        // it must equal the IdempotencyKey the job was stored with.
        var key = $"{deviceId}:{remoteJobId}";
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        // Jobs in Queued, Processing or Succeeded do not match, so a reoffer of a live or finished
        // job changes nothing and returns false. Attempts is not reset.
        cmd.CommandText = """
            UPDATE jobs SET
              State = $q,
              NextRunAt = NULL,
              LockedUntil = NULL,
              LockOwner = NULL,
              LastErrorJson = NULL,
              PayloadJson = COALESCE($pj, PayloadJson),
              UpdatedAt = $u
            WHERE DeviceId = $d AND IdempotencyKey = $ik AND State IN ($f, $dl)
            """;
        cmd.Parameters.AddWithValue("$q", JobStates.Queued);
        // A null, empty or whitespace payload becomes NULL, so COALESCE keeps the stored payload.
        cmd.Parameters.AddWithValue("$pj", string.IsNullOrWhiteSpace(payloadJson) ? DBNull.Value : payloadJson);
        cmd.Parameters.AddWithValue("$u", F(utcNow));
        cmd.Parameters.AddWithValue("$d", deviceId);
        cmd.Parameters.AddWithValue("$ik", key);
        cmd.Parameters.AddWithValue("$f", JobStates.Failed);
        cmd.Parameters.AddWithValue("$dl", JobStates.Deadletter);
        var r = await cmd.ExecuteNonQueryAsync(cancellationToken);
        return r > 0;
    }

    /// <summary>
    /// Reads a job's remote id inside the caller's transaction; the caller calls it only after
    /// updating that job in the same transaction, so the row exists.
    /// </summary>
    private static async Task<string> GetRemoteJobIdAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        string jobId,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = "SELECT RemoteJobId FROM jobs WHERE JobId = $jid";
        cmd.Parameters.AddWithValue("$jid", jobId);
        var remObj = await cmd.ExecuteScalarAsync(ct);
        return (string)remObj!;
    }

    /// <summary>
    /// Binds every column of a job row for TryInsertJobIgnoreAsync; optional fields become DBNull
    /// and timestamps go through F.
    /// </summary>
    private static void AddJobParams(SqliteCommand cmd, JobRecord j)
    {
        cmd.Parameters.AddWithValue("$jid", j.JobId);
        cmd.Parameters.AddWithValue("$rid", j.RemoteJobId);
        cmd.Parameters.AddWithValue("$did", j.DeviceId);
        cmd.Parameters.AddWithValue("$ik", j.IdempotencyKey);
        cmd.Parameters.AddWithValue("$st", j.State);
        cmd.Parameters.AddWithValue("$at", j.Attempts);
        cmd.Parameters.AddWithValue("$nra", j.NextRunAt is null ? DBNull.Value : F(j.NextRunAt.Value));
        cmd.Parameters.AddWithValue("$lu", j.LockedUntil is null ? DBNull.Value : F(j.LockedUntil.Value));
        cmd.Parameters.AddWithValue("$lo", (object?)j.LockOwner ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$pj", j.PayloadJson);
        cmd.Parameters.AddWithValue("$le", (object?)j.LastErrorJson ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$ca", F(j.CreatedAt));
        cmd.Parameters.AddWithValue("$ua", F(j.UpdatedAt));
    }

    /// <summary>
    /// Maps one row by position, so the column order of each SELECT that feeds it must match: JobId
    /// first, UpdatedAt thirteenth.
    /// </summary>
    private static JobRecord ReadJob(SqliteDataReader r) => new()
    {
        JobId = r.GetString(0),
        RemoteJobId = r.GetString(1),
        DeviceId = r.GetString(2),
        IdempotencyKey = r.GetString(3),
        State = r.GetString(4),
        Attempts = r.GetInt32(5),
        NextRunAt = r.IsDBNull(6) ? null : P(r.GetString(6)),
        LockedUntil = r.IsDBNull(7) ? null : P(r.GetString(7)),
        LockOwner = r.IsDBNull(8) ? null : r.GetString(8),
        PayloadJson = r.GetString(9),
        LastErrorJson = r.IsDBNull(10) ? null : r.GetString(10),
        CreatedAt = P(r.GetString(11)),
        UpdatedAt = P(r.GetString(12))
    };

    /// <summary>
    /// Converts to UTC and writes the round-trip pattern, fixed width with seven fractional digits
    /// and a Z, so text order in SQL matches time order.
    /// </summary>
    private static string F(DateTimeOffset t) => t.UtcDateTime.ToString("o");
    /// <summary>
    /// RoundtripKind reads the trailing Z as UTC, so values written by F come back with a zero
    /// offset.
    /// </summary>
    private static DateTimeOffset P(string s) => DateTimeOffset.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind);

    /// <summary>
    /// Typed payload for RemoteComplete messages, shared by the success path and its repair so both
    /// write the same JSON shape.
    /// </summary>
    private sealed class RemoteCompletePayload
    {
        public string? RemoteJobId { get; set; }
        public string? FiscalReceiptNumber { get; set; }
        public string? FiscalDateTime { get; set; }
        public string? ReceiptTotal { get; set; }
        public string? RawResponseSnapshot { get; set; }
    }

    /// <summary>
    /// Camel-cases property names and leaves null properties out of every outbox payload this class
    /// writes.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };
}
