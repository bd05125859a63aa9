/*
 * Builds the fiscal server's Zahtjev request XML as text for commands without a receipt, always
 * through one private builder. It also parses ISO dates given for reports.
 */
using System.Globalization;
using System.Xml.Linq;

namespace RalroDex.Infrastructure.Payload;

/// <summary>
/// Request XML of the fiscal server for commands that carry no receipt: the driver's
/// <c>Zahtjev</c> (BrojZahtjeva, VrstaZahtjeva, Parametri of Naziv/Vrijednost).
/// </summary>
public static class GalberelZahtjevXml
{
    public const int DuplikatDnevnogIzvjestaja = 5;
    public const int PeriodicniIzvjestaj = 7;

    public static string EmptyParametri(int vrstaZahtjeva, int brojZahtjeva) => Zahtjev(vrstaZahtjeva, brojZahtjeva);

    public static string DailyReportDuplicate(string brojDnevnogIzvjestaja, int brojZahtjeva) =>
        Zahtjev(DuplikatDnevnogIzvjestaja, brojZahtjeva, ("BrojDnevnogIzvjestaja", brojDnevnogIzvjestaja));

    /// <summary>
    /// BrojZahtjeva is fixed at 1 here. Only the date part is sent, as year-month-day in the
    /// invariant culture, so the time of day is dropped.
    /// </summary>
    public static string PeriodicReport(DateTime fromDate, DateTime toDate) =>
        Zahtjev(PeriodicniIzvjestaj, 1,
            ("odDatuma", fromDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
            ("doDatuma", toDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));

    /// <summary>An ISO-8601 date or date-time; its date part.</summary>
    public static bool TryParseIsoDate(string? value, out DateTime date)
    {
        date = default;
        if (string.IsNullOrWhiteSpace(value)
            || !DateTimeOffset.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
            return false;
        // The day is taken in the parsed value's own offset, without converting it to local or UTC
        // time. Null, blank or unparseable input returns false and leaves date at default.
        date = parsed.Date;
        return true;
    }

    /// <summary>
    /// Output is the declaration, a newline and the indented element. BrojZahtjeva, VrstaZahtjeva
    /// and Parametri appear in that order, and with no parameters Parametri is an empty element.
    /// </summary>
    private static string Zahtjev(int vrstaZahtjeva, int brojZahtjeva, params (string Naziv, string Vrijednost)[] parametri) =>
        new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + new XElement("Zahtjev",
            new XElement("BrojZahtjeva", brojZahtjeva),
            new XElement("VrstaZahtjeva", vrstaZahtjeva),
            new XElement("Parametri", parametri.Select(p =>
                new XElement("Parametar", new XElement("Naziv", p.Naziv), new XElement("Vrijednost", p.Vrijednost)))));
}
