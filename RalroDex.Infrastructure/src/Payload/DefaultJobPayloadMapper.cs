/*
 * Turns a raw job payload string into request XML. A payload whose first non-space character opens
 * a JSON object or array is parsed, and the XML string is read from a fixed set of properties. Any
 * other payload is returned as it stands if it contains a RacunZahtjev element. Rejected shapes
 * end in InvalidOperationException, and JSON parse errors are wrapped in one.
 */
using System.Text.Json;
using RalroDex.Core;

namespace RalroDex.Infrastructure.Payload;

/// <summary>
/// Extracts galberel.exe XML from opaque job payload JSON (<c>xml</c>, <c>racunXml</c>, or <c>command_payload.xml</c>)
/// produced by the DALVETEC API queue bridge.
/// </summary>
public sealed class DefaultJobPayloadMapper : IJobPayloadMapper
{
    public string BuildRacunZahtjevXml(string payloadJson)
    {
        // Leading whitespace is trimmed on both sides of a byte-order mark.
        var trimmed = StripBom(payloadJson.AsSpan().TrimStart()).TrimStart().ToString();
        if (trimmed.Length > 0 && (trimmed[0] == '{' || trimmed[0] == '['))
        {
            return ExtractXmlFromJson(trimmed);
        }

        // Legacy: payload was bare XML
        if (trimmed.Contains("<RacunZahtjev", StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }

        throw new InvalidOperationException("Payload must contain RacunZahtjev XML or JSON with an \"xml\" / \"racunXml\" string property.");
    }

    /// <summary>
    /// At most one leading mark is removed; a second U+FEFF stays in place.
    /// </summary>
    private static ReadOnlySpan<char> StripBom(ReadOnlySpan<char> s)
    {
        // U+FEFF byte order mark
        return s.Length > 0 && s[0] == '\uFEFF' ? s[1..] : s;
    }

    private static string ExtractXmlFromJson(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // Keys are tried in order: xml, racunXml, command_payload.xml, then
            // command_payload.racunXml. The first key present wins, even when it holds JSON null
            // and a later key has a value.
            if (root.TryGetProperty("xml", out var xmlEl))
            {
                return xmlEl.GetString() ?? throw new InvalidOperationException("Payload.xml is null.");
            }

            if (root.TryGetProperty("racunXml", out var racunEl))
            {
                return racunEl.GetString() ?? throw new InvalidOperationException("Payload.racunXml is null.");
            }

            // command_payload is searched only when it is an object; a string or array there falls
            // through to the final exception.
            if (root.TryGetProperty("command_payload", out var cmd) && cmd.ValueKind == JsonValueKind.Object)
            {
                if (cmd.TryGetProperty("xml", out var nestedXml))
                {
                    return nestedXml.GetString() ?? throw new InvalidOperationException("Payload.command_payload.xml is null.");
                }

                if (cmd.TryGetProperty("racunXml", out var nestedRacunXml))
                {
                    return nestedRacunXml.GetString() ?? throw new InvalidOperationException("Payload.command_payload.racunXml is null.");
                }
            }
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException("Payload looks like JSON but could not be parsed.", ex);
        }

        throw new InvalidOperationException(
            "JSON payload must include \"xml\" / \"racunXml\" or command_payload.xml / command_payload.racunXml.");
    }
}
