/*
 * Fiscalization result. Success wraps a FiscalizeResult with the required raw response XML and an
 * optional receipt number, date-time and total; Failure carries a DeviceError.
 */
namespace RalroDex.Core;

public abstract class FiscalizeOutcome
{
    public sealed class Success : FiscalizeOutcome
    {
        public required FiscalizeResult Result { get; init; }
    }

    public sealed class Failure : FiscalizeOutcome
    {
        public required DeviceError Error { get; init; }
    }
}

public sealed class FiscalizeResult
{
    public string? FiscalReceiptNumber { get; init; }
    public string? FiscalDateTime { get; init; }
    public string? ReceiptTotal { get; init; }
    public required string RawResponseXml { get; init; }
}
