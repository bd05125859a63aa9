/*
 * Shared helpers for tRPC JSON bodies. Data extracts the success payload, and the Extract methods
 * read the message and code from an error object. StrictOptions deserializes payloads.
 */
using System.Text.Json;

namespace RalroDex.Infrastructure.Fiscal;

/// <summary>Reads tRPC bodies: <c>{"result":{"data":…}}</c> on success, <c>{"error":{"message","data":{"code"}}}</c> on failure.</summary>
public static class TrpcJsonResponse
{
    /// <summary>camelCase names; a missing or mistyped field throws <see cref="JsonException"/>.</summary>
    public static readonly JsonSerializerOptions StrictOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        RespectRequiredConstructorParameters = true,
        RespectNullableAnnotations = true
    };

    public static JsonElement Data(JsonElement root)
    {
        // Each step is checked in turn, so a non-object root, a missing or non-object result, and
        // a missing data property all end in the same JsonException. data itself may be of any
        // JSON kind.
        if (root.ValueKind == JsonValueKind.Object
            && root.TryGetProperty("result", out var result)
            && result.ValueKind == JsonValueKind.Object
            && result.TryGetProperty("data", out var data))
            return data;
        throw new JsonException("Response has no result.data.");
    }

    /// <summary>
    /// A missing, non-string or blank message falls back to a generic one, so the caller always
    /// gets text to show.
    /// </summary>
    public static string ExtractTrpcErrorMessage(JsonElement error) =>
        error.ValueKind == JsonValueKind.Object
        && error.TryGetProperty("message", out var m)
        && m.ValueKind == JsonValueKind.String
        && !string.IsNullOrWhiteSpace(m.GetString())
            ? m.GetString()!
            : "The server returned an error. Try again later.";

    public static string? ExtractTrpcErrorCode(JsonElement error) =>
        error.ValueKind == JsonValueKind.Object
        && error.TryGetProperty("data", out var d)
        && d.ValueKind == JsonValueKind.Object
        && d.TryGetProperty("code", out var c)
        && c.ValueKind == JsonValueKind.String
            ? c.GetString()
            : null;
}
