/*
 * Turns tRPC success bodies into typed results along one shared path. Each body is parsed as JSON,
 * its result.data is taken, and that is deserialized with the strict options.
 */
using System.Text.Json;
using RalroDex.Core;

namespace RalroDex.Infrastructure.Fiscal;

/// <summary>Result bodies of <c>fiscal.devices.*</c> and <c>org.apiKeys.introspect</c>; malformed ones throw <see cref="JsonException"/>.</summary>
public static class TrpcFiscalDevicesParser
{
    public static IReadOnlyList<FiscalDeviceListItem> ParseDeviceList(string body) => Parse<List<FiscalDeviceListItem>>(body);

    public static FiscalDeviceRegisterResult ParseRegisterResult(string body) => Parse<FiscalDeviceRegisterResult>(body);

    public static DeviceApiKeyMintResult ParseMintResult(string body) => Parse<DeviceApiKeyMintResult>(body);

    public static DeviceApiKeyIntrospectResult ParseIntrospectResult(string body) => Parse<DeviceApiKeyIntrospectResult>(body);

    private static T Parse<T>(string body)
    {
        using var doc = JsonDocument.Parse(body);
        // Any failure on this path surfaces to the caller as JsonException: malformed JSON, a
        // missing result.data, a mismatched field or a null payload.
        return TrpcJsonResponse.Data(doc.RootElement).Deserialize<T>(TrpcJsonResponse.StrictOptions)
            ?? throw new JsonException("Response data is null.");
    }
}
