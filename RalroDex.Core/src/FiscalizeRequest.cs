/*
 * Request carrying the receipt-request XML to be fiscalized.
 */
namespace RalroDex.Core;

public sealed class FiscalizeRequest
{
    public required string RacunZahtjevXml { get; init; }
}
