/*
 * Reads a KASAODGOVOR XML reply into a ParsedKasaOdgovor holding the raw text, the reply kind, an
 * OK flag, a name-to-value map of answers and, when not OK, an error message. Parse gathers each
 * Odgovor element's Naziv and Vrijednost pair, then picks the error text by a fixed order of
 * fallbacks. Any exception during parsing is caught and returned as a non-OK result carrying the
 * exception message.
 */
using System.Linq;
using System.Xml.Linq;

namespace RalroDex.Device.TorneDor;

internal static class KasaOdgovorParser
{
    /// <summary>
    /// Parses a KASAODGOVOR XML reply.
    /// </summary>
    public static ParsedKasaOdgovor Parse(string xml)
    {
        try
        {
            var doc = XDocument.Parse(xml);
            var root = doc.Root;
            if (root is null)
            {
                return new ParsedKasaOdgovor
                {
                    RawXml = xml,
                    VrstaOdgovora = null,
                    IsOk = false,
                    ErrorMessage = "Empty root"
                };
            }

            // Only a direct child VrstaOdgovora of the root is read, and OK matches ignoring case.
            // A missing element leaves IsOk false.
            var vrsta = root.Element("VrstaOdgovora")?.Value?.Trim();
            var isOk = string.Equals(vrsta, "OK", StringComparison.OrdinalIgnoreCase);

            var answers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Descendants finds Odgovor at any depth. A repeated Naziv keeps its last value, names
            // compare ignoring case, and entries with an empty Naziv are skipped.
            foreach (var el in root.Descendants("Odgovor"))
            {
                var naziv = el.Element("Naziv")?.Value?.Trim();
                var vrijednost = el.Element("Vrijednost")?.Value?.Trim();
                if (!string.IsNullOrEmpty(naziv))
                {
                    answers[naziv] = vrijednost ?? "";
                }
            }

            string? errorMessage = null;
            // When the reply is not OK, the error text is taken from the first of these that
            // exists: a non-blank Greska answer, a value starting with ERROR_, a blank-valued key
            // containing a space, the first named Odgovor summary, and finally the VrstaOdgovora
            // text.
            if (!isOk)
            {
                if (answers.TryGetValue("Greska", out var greska) && !string.IsNullOrWhiteSpace(greska))
                {
                    errorMessage = greska;
                }
                else
                {
                    var errorToken = answers.Values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v) && v.StartsWith("ERROR_", StringComparison.OrdinalIgnoreCase));
                    if (errorToken is not null)
                    {
                        errorMessage = errorToken;
                    }
                    else
                    {
                        var tokenKey = answers.FirstOrDefault(kv =>
                            string.IsNullOrWhiteSpace(kv.Value) && !string.IsNullOrWhiteSpace(kv.Key) && kv.Key.Contains(' ', StringComparison.Ordinal));
                        // A default pair with a null Key means no entry matched.
                        if (!string.IsNullOrEmpty(tokenKey.Key))
                        {
                            errorMessage = tokenKey.Key;
                        }
                        else if (TryFirstOdgovorNazivVrijednost(root, out var summary))
                        {
                            errorMessage = summary;
                        }
                        else
                        {
                            errorMessage = vrsta ?? "Unknown error";
                        }
                    }
                }
            }

            return new ParsedKasaOdgovor
            {
                RawXml = xml,
                VrstaOdgovora = vrsta,
                IsOk = isOk,
                ErrorMessage = errorMessage,
                Answers = answers
            };
        }
        catch (Exception ex)
        {
            return new ParsedKasaOdgovor
            {
                RawXml = xml,
                IsOk = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Returns the first Odgovor in document order whose trimmed Naziv is not empty, formatted as
    /// "Naziv (Vrijednost)" or as Naziv alone when the value is empty. For example, Naziv Stanje
    /// with Vrijednost 3 gives "Stanje (3)".
    /// </summary>
    private static bool TryFirstOdgovorNazivVrijednost(XElement root, out string summary)
    {
        summary = "";
        foreach (var el in root.Descendants("Odgovor"))
        {
            var naziv = el.Element("Naziv")?.Value?.Trim();
            var vrijednost = el.Element("Vrijednost")?.Value?.Trim();
            if (!string.IsNullOrEmpty(naziv))
            {
                summary = string.IsNullOrEmpty(vrijednost) ? naziv : $"{naziv} ({vrijednost})";
                return true;
            }
        }
        return false;
    }
}

internal sealed class ParsedKasaOdgovor
{
    public required string RawXml { get; init; }

    public string? VrstaOdgovora { get; init; }

    public bool IsOk { get; init; }

    public string? ErrorMessage { get; init; }

    public Dictionary<string, string> Answers { get; init; } = new(StringComparer.OrdinalIgnoreCase);
}
