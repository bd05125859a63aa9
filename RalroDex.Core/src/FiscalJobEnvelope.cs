/*
 * Defines the fixed set of job command names and the envelope that a parsed job payload becomes.
 * IsKnown accepts a command only if it is non-blank and is one of the eight constants, compared
 * ordinally and so case-sensitively.
 */
namespace RalroDex.Core;

/// <summary>
/// Job <c>payload</c> sadržaj: <c>command</c> + <c>command_payload</c> JSON + <c>xml</c> vendor dokument (npr. RacunZahtjev).
/// </summary>
public static class FiscalJobCommands
{
    public const string FiscalizeReceipt = "fiscalize_receipt";
    public const string RefundReceipt = "refund_receipt";
    public const string DailyReport = "daily_report";
    public const string PeriodicReport = "periodic_report";
    public const string CashBalance = "cash_balance";
    public const string CurrentBalance = "current_balance";
    public const string TransferOfBalance = "transfer_of_balance";
    public const string KdiReport = "kdi_report";

    /// <summary>
    /// IsKnown checks only this set, so a command constant added above is not recognized unless it
    /// is also listed here.
    /// </summary>
    public static readonly HashSet<string> All = new(StringComparer.Ordinal)
    {
        FiscalizeReceipt,
        RefundReceipt,
        DailyReport,
        PeriodicReport,
        CashBalance,
        CurrentBalance,
        TransferOfBalance,
        KdiReport,
    };

    public static bool IsKnown(string? command) =>
        !string.IsNullOrWhiteSpace(command) && All.Contains(command);
}

public sealed class FiscalJobEnvelope
{
    public required string Command { get; init; }
    /// <summary>
    /// Defaults to an empty JSON object, so readers such as TryGetString can parse it even when no
    /// command arguments were given.
    /// </summary>
    public string CommandPayloadJson { get; init; } = "{}";
    public string? VendorXml { get; init; }
}
