/*
 * Immutable stored result for a job: optional receipt number, date-time and total, plus the
 * required raw response text.
 */
namespace RalroDex.Core.Models;

public sealed class ResultRecord
{
    public required string JobId { get; init; }
    public string? FiscalReceiptNumber { get; init; }
    public string? FiscalDateTime { get; init; }
    public string? ReceiptTotal { get; init; }
    public required string RawResponseJson { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
