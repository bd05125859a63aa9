/*
 * Holds outbox messages that still have to be delivered. GetDueAsync returns rows whose NextRunAt
 * is unset or not later than the given time, in creation order. DeleteAsync removes a delivered
 * message. ScheduleRetryAsync counts an attempt and moves NextRunAt later, so the message drops
 * out of GetDueAsync until that time. Each call opens its own connection.
 */
using RalroDex.Core;
using RalroDex.Core.Models;
using static RalroDex.Infrastructure.Sqlite.SqliteDatabase;

namespace RalroDex.Infrastructure.Sqlite;

public sealed class SqliteOutboxRepository : IOutboxRepository
{
    private readonly SqliteDatabase _db;

    public SqliteOutboxRepository(SqliteDatabase db) => _db = db;

    /// <summary>Messages whose time has come, oldest first, so a job's start goes before its result.</summary>
    public async Task<IReadOnlyList<OutboxRecord>> GetDueAsync(DateTimeOffset utcNow, int take, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT OutboxId, JobId, Type, PayloadJson, IdempotencyKey, Attempts, NextRunAt, CreatedAt, UpdatedAt
            FROM outbox WHERE NextRunAt IS NULL OR NextRunAt <= $now
            ORDER BY CreatedAt, rowid LIMIT $t
            """;
        cmd.Parameters.AddWithValue("$now", F(utcNow));
        // take caps the batch: with 80 due rows and take 50, the 50 oldest come back.
        cmd.Parameters.AddWithValue("$t", take);
        var list = new List<OutboxRecord>();
        await using var r = await cmd.ExecuteReaderAsync(cancellationToken);
        while (await r.ReadAsync(cancellationToken))
        {
            list.Add(new OutboxRecord
            {
                OutboxId = r.GetString(0),
                JobId = r.GetString(1),
                Type = r.GetString(2),
                PayloadJson = r.GetString(3),
                IdempotencyKey = r.GetString(4),
                Attempts = r.GetInt32(5),
                NextRunAt = r.IsDBNull(6) ? null : P(r.GetString(6)),
                CreatedAt = P(r.GetString(7)),
                UpdatedAt = P(r.GetString(8))
            });
        }

        return list;
    }

    public async Task DeleteAsync(string outboxId, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM outbox WHERE OutboxId = $o";
        cmd.Parameters.AddWithValue("$o", outboxId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task ScheduleRetryAsync(string outboxId, DateTimeOffset nextRunAt, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        // Attempts is raised inside SQL, so an OutboxRecord read earlier still holds the count
        // from before this retry.
        cmd.CommandText = "UPDATE outbox SET Attempts = Attempts + 1, NextRunAt = $n, UpdatedAt = $u WHERE OutboxId = $o";
        cmd.Parameters.AddWithValue("$n", F(nextRunAt));
        cmd.Parameters.AddWithValue("$u", F(DateTimeOffset.UtcNow));
        cmd.Parameters.AddWithValue("$o", outboxId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }
}
