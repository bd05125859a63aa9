/*
 * Completion body with an optional receipt number, date-time, total and raw response snapshot.
 */
namespace RalroDex.Core;

public sealed class RemoteCompleteBody
{
    public string? FiscalReceiptNumber { get; init; }
    public string? FiscalDateTime { get; init; }
    public string? ReceiptTotal { get; init; }
    public string? RawResponseSnapshot { get; init; }
}
