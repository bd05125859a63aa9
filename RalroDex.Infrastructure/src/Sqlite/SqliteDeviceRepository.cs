/*
 * Maps rows of the devices table to DeviceRecord and back, opening a new connection for each call.
 * Nullable columns map to null, and timestamps pass through SqliteDatabase.F and P. The three
 * writers split the columns between them. UpsertAsync changes the configuration of an existing
 * device, SetDegradedUntilAsync changes only DegradedUntil, and UpdateHealthAsync changes only the
 * health status and its time. None of them overwrites the others' columns.
 */
using RalroDex.Core;
using RalroDex.Core.Models;
using static RalroDex.Infrastructure.Sqlite.SqliteDatabase;

namespace RalroDex.Infrastructure.Sqlite;

public sealed class SqliteDeviceRepository : IDeviceRepository
{
    private readonly SqliteDatabase _db;

    public SqliteDeviceRepository(SqliteDatabase db) => _db = db;

    public async Task<DeviceRecord?> GetAsync(string deviceId, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT DeviceId, ComPort, VendorProfile, IsEnabled, LastHealthAt, LastHealthStatus, DegradedUntil
            FROM devices WHERE DeviceId = $d
            """;
        cmd.Parameters.AddWithValue("$d", deviceId);
        await using var r = await cmd.ExecuteReaderAsync(cancellationToken);
        // DeviceId is the primary key, so at most one row matches; no row gives null.
        if (!await r.ReadAsync(cancellationToken))
            return null;
        return new DeviceRecord
        {
            DeviceId = r.GetString(0),
            ComPort = r.GetString(1),
            VendorProfile = r.IsDBNull(2) ? null : r.GetString(2),
            IsEnabled = r.GetInt64(3) != 0,
            LastHealthAt = r.IsDBNull(4) ? null : P(r.GetString(4)),
            LastHealthStatus = r.IsDBNull(5) ? null : r.GetString(5),
            DegradedUntil = r.IsDBNull(6) ? null : P(r.GetString(6))
        };
    }

    /// <summary>Inserts the device, or updates its configuration; health and degraded state stay as recorded.</summary>
    public async Task UpsertAsync(DeviceRecord device, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            INSERT INTO devices (DeviceId, ComPort, VendorProfile, IsEnabled, LastHealthAt, LastHealthStatus, DegradedUntil)
            VALUES ($d, $cp, $vp, $en, $lha, $lhs, $du)
            ON CONFLICT (DeviceId) DO UPDATE SET ComPort = excluded.ComPort, VendorProfile = excluded.VendorProfile, IsEnabled = excluded.IsEnabled
            """;
        cmd.Parameters.AddWithValue("$d", device.DeviceId);
        cmd.Parameters.AddWithValue("$cp", device.ComPort);
        // The cast lets ?? combine a string with DBNull.Value; SQL NULL is written as DBNull
        // rather than null.
        cmd.Parameters.AddWithValue("$vp", (object?)device.VendorProfile ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$en", device.IsEnabled ? 1 : 0);
        cmd.Parameters.AddWithValue("$lha", device.LastHealthAt is { } at ? F(at) : DBNull.Value);
        cmd.Parameters.AddWithValue("$lhs", (object?)device.LastHealthStatus ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$du", device.DegradedUntil is { } du ? F(du) : DBNull.Value);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// An unknown deviceId updates no row and raises no error; a null degradedUntil clears the
    /// column.
    /// </summary>
    public async Task SetDegradedUntilAsync(string deviceId, DateTimeOffset? degradedUntil, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "UPDATE devices SET DegradedUntil = $du WHERE DeviceId = $d";
        cmd.Parameters.AddWithValue("$du", degradedUntil is { } du ? F(du) : DBNull.Value);
        cmd.Parameters.AddWithValue("$d", deviceId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task UpdateHealthAsync(string deviceId, string status, CancellationToken cancellationToken = default)
    {
        await using var c = _db.OpenConnection();
        await using var cmd = c.CreateCommand();
        // The health time comes from the clock at this call, not from the caller; an unknown id
        // again changes nothing.
        cmd.CommandText = "UPDATE devices SET LastHealthStatus = $s, LastHealthAt = $at WHERE DeviceId = $d";
        cmd.Parameters.AddWithValue("$s", status);
        cmd.Parameters.AddWithValue("$at", F(DateTimeOffset.UtcNow));
        cmd.Parameters.AddWithValue("$d", deviceId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }
}
