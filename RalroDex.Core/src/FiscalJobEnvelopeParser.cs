/*
 * Turns a job payload string into a FiscalJobEnvelope and accepts either raw receipt-request XML
 * or a JSON object. From JSON it reads the command from a string "command" property, the arguments
 * from a "command_payload" object, and vendor XML from an "xml" or "racunXml" string. TryGetString
 * is the shared lookup: it returns the first non-blank string, trimmed, among the given property
 * names, and TryGetXml builds on it.
 */
using System.Text.Json;

namespace RalroDex.Core;

/// <summary>
/// Job <c>payload</c> sadržaj: ili čisti XML (RacunZahtjev), ili JSON s <c>command</c> i opcionalnim <c>command_payload</c> (vidi <see cref="FiscalJobEnvelope"/>).
/// </summary>
public static class FiscalJobEnvelopeParser
{
    public static FiscalJobEnvelope Parse(string payloadJson)
    {
        // Leading whitespace is trimmed on both sides of a byte-order mark.
        var trimmed = payloadJson.AsSpan().TrimStart();
        if (trimmed.Length > 0 && trimmed[0] == '\uFEFF')
        {
            trimmed = trimmed[1..].TrimStart();
        }

        var s = trimmed.ToString();

        // Text that does not start with '{' or '[' is treated as XML. It is accepted only if it
        // contains the element name anywhere, matched case-insensitively, and it always becomes a
        // fiscalize_receipt job.
        if (s.Length > 0 && s[0] != '{' && s[0] != '[')
        {
            if (s.Contains("<RacunZahtjev", StringComparison.OrdinalIgnoreCase))
            {
                return new FiscalJobEnvelope
                {
                    Command = FiscalJobCommands.FiscalizeReceipt,
                    CommandPayloadJson = "{}",
                    VendorXml = s,
                };
            }

            throw new InvalidOperationException("Payload must be JSON with \"command\" or raw RacunZahtjev XML.");
        }

        using var doc = JsonDocument.Parse(s);
        var root = doc.RootElement;

        string? command = null;
        // A root that is not a JSON object, such as an array, makes TryGetProperty throw
        // InvalidOperationException.
        if (root.TryGetProperty("command", out var commandEl) && commandEl.ValueKind == JsonValueKind.String)
        {
            command = commandEl.GetString();
        }

        var cmdPayload = "{}";
        // A command_payload that is not an object is ignored, and the arguments stay "{}".
        var hasCmd = root.TryGetProperty("command_payload", out var cmdEl) && cmdEl.ValueKind == JsonValueKind.Object;
        if (hasCmd)
        {
            cmdPayload = cmdEl.GetRawText();
        }

        // Without a command, XML at the root wins over XML inside command_payload, and the job
        // defaults to fiscalize_receipt.
        if (string.IsNullOrWhiteSpace(command))
        {
            var legacyXml = TryGetXml(root) ?? (hasCmd ? TryGetXml(cmdEl) : null);
            if (legacyXml != null)
            {
                return new FiscalJobEnvelope
                {
                    Command = FiscalJobCommands.FiscalizeReceipt,
                    CommandPayloadJson = cmdPayload,
                    VendorXml = legacyXml,
                };
            }

            throw new InvalidOperationException(
                "JSON payload must include \"command\" (or legacy xml / racunXml for fiscalize_receipt).");
        }

        // With a command, XML is looked up only inside command_payload when that object exists,
        // otherwise only at the root. The command is trimmed but is not checked against the known
        // list.
        var vendorXml = hasCmd ? TryGetXml(cmdEl) : TryGetXml(root);

        return new FiscalJobEnvelope
        {
            Command = command.Trim(),
            CommandPayloadJson = cmdPayload,
            VendorXml = vendorXml,
        };
    }

    /// <summary>First non-empty string among names (case-sensitive property names).</summary>
    public static string? TryGetString(string? commandPayloadJson, params string[] names)
    {
        // Null or blank input is parsed as an empty object, so the result is null. Invalid JSON
        // throws.
        using var doc = JsonDocument.Parse(
            string.IsNullOrWhiteSpace(commandPayloadJson) ? "{}" : commandPayloadJson);
        return TryGetString(doc.RootElement, names);
    }

    public static string? TryGetString(JsonElement obj, params string[] names)
    {
        if (obj.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var name in names)
        {
            if (!obj.TryGetProperty(name, out var el))
            {
                continue;
            }

            if (el.ValueKind != JsonValueKind.String)
            {
                continue;
            }

            var v = el.GetString();
            // Blank values are skipped: for {"a":" ","b":"x"} and names a, b the result is "x".
            if (!string.IsNullOrWhiteSpace(v))
            {
                return v.Trim();
            }
        }

        return null;
    }

    private static string? TryGetXml(JsonElement obj)
    {
        if (obj.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        return TryGetString(obj, "xml", "racunXml");
    }
}
