using System.Text.Json;
using RalroDex.Core.Remote;
using RalroDex.Infrastructure.Fiscal;

namespace RalroDex.Infrastructure.Remote;

public static class TrpcFiscalQueueParser
{
    /// <summary>The leased jobs of a <c>fiscal.devices.acquireJobs</c> result (an array in result.data).</summary>
    public static IReadOnlyList<RemoteJobDto> ParseAcquireJobsResult(string body, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.Parse(body);
        return TrpcJsonResponse.Data(doc.RootElement).Deserialize<List<RemoteJobDto>>(options) ?? [];
    }
}
