/*
 * Async persistence for device records: lookup by id with a nullable result, upsert, setting the
 * nullable degraded-until time, and recording a health status string.
 */
using RalroDex.Core.Models;

namespace RalroDex.Core;

public interface IDeviceRepository
{
    Task<DeviceRecord?> GetAsync(string deviceId, CancellationToken cancellationToken = default);
    Task UpsertAsync(DeviceRecord device, CancellationToken cancellationToken = default);
    Task SetDegradedUntilAsync(string deviceId, DateTimeOffset? degradedUntil, CancellationToken cancellationToken = default);
    Task UpdateHealthAsync(string deviceId, string status, CancellationToken cancellationToken = default);
}
