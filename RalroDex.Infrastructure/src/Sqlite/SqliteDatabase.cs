/*
 * Points at one SQLite file: OpenConnection builds and opens a new connection from the string
 * fixed at construction, and the caller must dispose it. Migrate creates the tables and indexes
 * with IF NOT EXISTS, so it can run at every start. F and P are the shared timestamp format. F's
 * UTC round-trip text has a fixed width, so string comparisons in SQL, such as NextRunAt <= $now,
 * follow time order. P reads that text back.
 */
using Microsoft.Data.Sqlite;

namespace RalroDex.Infrastructure.Sqlite;

/// <summary>The gateway's SQLite file: the job queue, results, the outbox and the device rows.</summary>
public sealed class SqliteDatabase
{
    private readonly string _connectionString;

    public SqliteDatabase(string path)
    {
        Path = path;
        // DefaultTimeout is in seconds and bounds how long each command waits before failing,
        // including while another connection holds the database locked.
        _connectionString = new SqliteConnectionStringBuilder { DataSource = path, DefaultTimeout = 30 }.ToString();
    }

    public string Path { get; }

    public SqliteConnection OpenConnection()
    {
        var c = new SqliteConnection(_connectionString);
        c.Open();
        return c;
    }

    /// <summary>Creates the tables when missing; a re-offered job is the same (DeviceId, IdempotencyKey).</summary>
    public void Migrate()
    {
        using var c = OpenConnection();
        using var cmd = c.CreateCommand();
        cmd.CommandText = """
            PRAGMA journal_mode = WAL;
            CREATE TABLE IF NOT EXISTS jobs (
              JobId TEXT PRIMARY KEY,
              RemoteJobId TEXT NOT NULL,
              DeviceId TEXT NOT NULL,
              IdempotencyKey TEXT NOT NULL,
              State TEXT NOT NULL,
              Attempts INTEGER NOT NULL DEFAULT 0,
              NextRunAt TEXT NULL,
              LockedUntil TEXT NULL,
              LockOwner TEXT NULL,
              PayloadJson TEXT NOT NULL,
              LastErrorJson TEXT NULL,
              CreatedAt TEXT NOT NULL,
              UpdatedAt TEXT NOT NULL,
              UNIQUE (DeviceId, IdempotencyKey)
            );
            CREATE INDEX IF NOT EXISTS ix_jobs_device_state ON jobs (DeviceId, State, NextRunAt);
            CREATE TABLE IF NOT EXISTS results (
              JobId TEXT PRIMARY KEY,
              FiscalReceiptNumber TEXT NULL,
              FiscalDateTime TEXT NULL,
              ReceiptTotal TEXT NULL,
              RawResponseJson TEXT NOT NULL,
              CreatedAt TEXT NOT NULL
            );
            CREATE TABLE IF NOT EXISTS outbox (
              OutboxId TEXT PRIMARY KEY,
              JobId TEXT NOT NULL,
              Type TEXT NOT NULL,
              PayloadJson TEXT NOT NULL,
              IdempotencyKey TEXT NOT NULL,
              Attempts INTEGER NOT NULL DEFAULT 0,
              NextRunAt TEXT NULL,
              CreatedAt TEXT NOT NULL,
              UpdatedAt TEXT NOT NULL
            );
            CREATE INDEX IF NOT EXISTS ix_outbox_due ON outbox (NextRunAt, CreatedAt);
            CREATE TABLE IF NOT EXISTS devices (
              DeviceId TEXT PRIMARY KEY,
              ComPort TEXT NOT NULL,
              VendorProfile TEXT NULL,
              IsEnabled INTEGER NOT NULL,
              LastHealthAt TEXT NULL,
              LastHealthStatus TEXT NULL,
              DegradedUntil TEXT NULL
            );
            """;
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// For example, an instant at +02:00 is stored as its UTC time with a trailing Z and seven
    /// fractional digits, so equal instants always give equal strings.
    /// </summary>
    internal static string F(DateTimeOffset t) => t.UtcDateTime.ToString("o");

    /// <summary>
    /// RoundtripKind keeps the Z, so the parsed value comes back with a zero offset.
    /// </summary>
    internal static DateTimeOffset P(string s) => DateTimeOffset.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind);
}
