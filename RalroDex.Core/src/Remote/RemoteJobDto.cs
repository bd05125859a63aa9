/*
 * Remote job offer bound to camelCase JSON names: remote id, payload string, lease id and lease
 * expiry, all of them nullable.
 */
using System.Text.Json.Serialization;

namespace RalroDex.Core.Remote;

public sealed class RemoteJobDto
{
    [JsonPropertyName("remoteJobId")]
    public string? RemoteJobId { get; set; }

    [JsonPropertyName("payload")]
    public string? Payload { get; set; }

    [JsonPropertyName("leaseId")]
    public string? LeaseId { get; set; }

    [JsonPropertyName("leaseUntil")]
    public DateTimeOffset? LeaseUntil { get; set; }
}
