/*
 * Translates a fiscal job envelope into a device request that pairs an endpoint path with request
 * XML. Map first checks the command against the known set, then a switch picks one builder.
 * Receipt and refund reuse the vendor XML from the envelope, the periodic and duplicate-report
 * commands read dates or a report number from the command payload JSON, and the remaining reports
 * send empty parameter XML. Missing or invalid input surfaces as InvalidOperationException with a
 * message naming what is required.
 */
using RalroDex.Core;

namespace RalroDex.Infrastructure.Payload;

/// <summary>OEM <c>galberel.exe</c> HTTP-local request for one physical device invocation.</summary>
public sealed class FiscalDeviceCommandRequest
{
    /// <summary>
    /// Endpoint path chosen per command in Map, e.g. stampatifiskalniracun for a receipt and
    /// stampatireklamiraniracun for a refund.
    /// </summary>
    public required string TfsPath { get; init; }
    public required string RequestXml { get; init; }
}

/// <summary>
/// Maps a job envelope to the local galberel.exe endpoint path and request XML; unknown commands are
/// rejected before the switch.
/// </summary>
public sealed class FiscalJobCommandMapper : IFiscalJobCommandMapper
{
    public FiscalDeviceCommandRequest Map(FiscalJobEnvelope envelope)
    {
        var command = envelope.Command;
        // Supported names are sorted ordinally for the message, so its text does not depend on the
        // order of the known set.
        if (!FiscalJobCommands.IsKnown(command))
        {
            throw new InvalidOperationException(
                $"Unknown fiscal job command '{command}'. Supported: {string.Join(", ", FiscalJobCommands.All.OrderBy(x => x, StringComparer.Ordinal))}.");
        }

        return command switch
        {
            FiscalJobCommands.FiscalizeReceipt => Receipt(envelope, "stampatifiskalniracun"),
            FiscalJobCommands.RefundReceipt => Receipt(envelope, "stampatireklamiraniracun"),
            FiscalJobCommands.DailyReport => new FiscalDeviceCommandRequest
            {
                TfsPath = "stampatidnevniizvjestaj",
                RequestXml = GalberelZahtjevXml.EmptyParametri(4, 1)
            },
            FiscalJobCommands.PeriodicReport => Periodic(envelope),
            FiscalJobCommands.CashBalance or FiscalJobCommands.CurrentBalance or FiscalJobCommands.TransferOfBalance
                => new FiscalDeviceCommandRequest
                {
                    TfsPath = "stampatipresjekstanja",
                    RequestXml = GalberelZahtjevXml.EmptyParametri(6, 1)
                },
            FiscalJobCommands.KdiReport => Kdi(envelope),
            _ => throw new InvalidOperationException($"Unhandled fiscal job command '{command}'.")
        };
    }

    private static FiscalDeviceCommandRequest Receipt(FiscalJobEnvelope envelope, string tfsPath)
    {
        var request = envelope.VendorXml;
        // Null, empty and whitespace-only XML are all rejected before trimming.
        if (string.IsNullOrWhiteSpace(request))
        {
            throw new InvalidOperationException(
                $"Command '{envelope.Command}' requires command_payload.xml (RacunZahtjev).");
        }

        request = request.Trim();
        // The declaration is added only when missing, and the test ignores case. Example:
        // "<RacunZahtjev/>" becomes the utf-8 declaration, a newline, then the element.
        if (!request.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase))
        {
            request = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + request;
        }

        return new FiscalDeviceCommandRequest
        {
            TfsPath = tfsPath,
            RequestXml = request
        };
    }

    private static FiscalDeviceCommandRequest Periodic(FiscalJobEnvelope envelope)
    {
        // Each key list is tried in the order given. Both values are read before parsing, so a
        // missing date and an unparsable date produce the same error.
        var from = FiscalJobEnvelopeParser.TryGetString(envelope.CommandPayloadJson, "fromDate", "from", "odDatuma");
        var to = FiscalJobEnvelopeParser.TryGetString(envelope.CommandPayloadJson, "toDate", "to", "doDatuma");
        if (!GalberelZahtjevXml.TryParseIsoDate(from, out var fromDate) || !GalberelZahtjevXml.TryParseIsoDate(to, out var toDate))
        {
            throw new InvalidOperationException(
                "Command 'periodic_report' requires command_payload.fromDate and toDate (ISO-8601).");
        }

        // Equal dates pass, so a single-day period is accepted.
        if (toDate < fromDate)
        {
            throw new InvalidOperationException("Command 'periodic_report' toDate must be on or after fromDate.");
        }

        return new FiscalDeviceCommandRequest
        {
            TfsPath = "stampatiperiodicniizvjestaj",
            RequestXml = GalberelZahtjevXml.PeriodicReport(fromDate, toDate)
        };
    }

    private static FiscalDeviceCommandRequest Kdi(FiscalJobEnvelope envelope)
    {
        // Both capitalisations of the Galberel key name are tried; the number is passed on as a
        // string without numeric validation.
        var number = FiscalJobEnvelopeParser.TryGetString(
            envelope.CommandPayloadJson,
            "dailyReportNumber", "brojDnevnogIzvjestaja", "BrojDnevnogIzvjestaja");
        // Only emptiness is rejected here.
        if (string.IsNullOrWhiteSpace(number))
        {
            throw new InvalidOperationException(
                "Command 'kdi_report' requires command_payload.dailyReportNumber (Galberel BrojDnevnogIzvjestaja).");
        }

        return new FiscalDeviceCommandRequest
        {
            TfsPath = "stampatiduplikatdnevnogizvjestaja",
            RequestXml = GalberelZahtjevXml.DailyReportDuplicate(number, 1)
        };
    }
}
