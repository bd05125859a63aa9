/*
 * Exercises the pure rules the workers depend on: the job envelope parser, the command-to-request
 * mapper, the payload mapper, device error mapping, the KasaOdgovor reply parser, the heartbeat
 * identity fallback and the persisted device binding. Most tests feed small literal inputs and
 * compare the mapped fields as tuples. Only the binding test needs a TestGateway, for its
 * temporary data root.
 */
using RalroDex.Core;
using RalroDex.Core.Remote;
using RalroDex.Device.TorneDor;
using RalroDex.Infrastructure.Config;
using RalroDex.Infrastructure.Payload;
using RalroDex.Infrastructure.Secrets;
using RalroDex.Shared;

namespace RalroDex.Tests;

/// <summary>The rules the workers rest on: payload parsing and mapping, device errors and replies, identity and binding.</summary>
public class RulesTests
{
    [Fact]
    public void EnvelopeParserTakesCommandXmlOrLegacyXml()
    {
        // Leading spaces and a byte order mark are skipped. A bare RacunZahtjev document counts as
        // a fiscalize_receipt job whose XML is the document itself.
        var raw = FiscalJobEnvelopeParser.Parse("  \uFEFF<RacunZahtjev/>");
        Assert.Equal((FiscalJobCommands.FiscalizeReceipt, "<RacunZahtjev/>"), (raw.Command, raw.VendorXml));

        // With both present, the top-level racunXml wins over command_payload.xml.
        var legacy = FiscalJobEnvelopeParser.Parse("""{"racunXml":"<a/>","command_payload":{"xml":"<b/>"}}""");
        Assert.Equal((FiscalJobCommands.FiscalizeReceipt, "<a/>"), (legacy.Command, legacy.VendorXml));

        // The command name is trimmed. For daily_report the "xml" field is ignored, and
        // command_payload is kept as raw JSON text.
        var command = FiscalJobEnvelopeParser.Parse("""{"command":" daily_report ","xml":"<root/>","command_payload":{"n":"1"}}""");
        Assert.Equal(("daily_report", null, """{"n":"1"}"""), (command.Command, command.VendorXml, command.CommandPayloadJson));

        Assert.Throws<InvalidOperationException>(() => FiscalJobEnvelopeParser.Parse("<Other/>"));
        // command_payload must be an object; a string there is rejected.
        Assert.Throws<InvalidOperationException>(() => FiscalJobEnvelopeParser.Parse("""{"command_payload":"<RacunZahtjev/>"}"""));
        // Returns the first key whose value is not blank, and a JSON number comes back as its
        // text.
        Assert.Equal("7", FiscalJobEnvelopeParser.TryGetString("""{"a":7,"b":" ","c":" 7 "}""", "a", "b", "c"));
    }

    [Fact]
    public void CommandMapperGivesPathAndRequestXml()
    {
        var mapper = new FiscalJobCommandMapper();
        FiscalDeviceCommandRequest Map(string command, string payload = "{}", string? xml = null) =>
            mapper.Map(new FiscalJobEnvelope { Command = command, CommandPayloadJson = payload, VendorXml = xml });

        // Request XML is trimmed and prefixed with a UTF-8 XML declaration.
        var refund = Map(FiscalJobCommands.RefundReceipt, xml: " <RacunZahtjev/> ");
        Assert.Equal("stampatireklamiraniracun", refund.TfsPath);
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", refund.RequestXml);
        Assert.EndsWith("<RacunZahtjev/>", refund.RequestXml);
        Assert.Equal("stampatipresjekstanja", Map(FiscalJobCommands.TransferOfBalance).TfsPath);

        // Payload fields become Naziv and Vrijednost pairs in the request XML.
        var kdi = Map(FiscalJobCommands.KdiReport, """{"BrojDnevnogIzvjestaja":"12"}""");
        Assert.Equal("stampatiduplikatdnevnogizvjestaja", kdi.TfsPath);
        Assert.Contains("<Naziv>BrojDnevnogIzvjestaja</Naziv>", kdi.RequestXml);
        Assert.Contains("<Vrijednost>12</Vrijednost>", kdi.RequestXml);

        // "from" is accepted in place of "fromDate", and a timestamp is cut to its date.
        Assert.Contains("<Vrijednost>2026-03-01</Vrijednost>",
            Map(FiscalJobCommands.PeriodicReport, """{"from":"2026-03-01T10:00:00Z","toDate":"2026-03-01"}""").RequestXml);
        // A fromDate after toDate, a date that cannot be parsed, a KDI report without its number,
        // and blank receipt XML are all rejected.
        Assert.Throws<InvalidOperationException>(() => Map(FiscalJobCommands.PeriodicReport, """{"fromDate":"2026-03-02","toDate":"2026-03-01"}"""));
        Assert.Throws<InvalidOperationException>(() => Map(FiscalJobCommands.PeriodicReport, """{"fromDate":"yesterday","toDate":"2026-03-01"}"""));
        Assert.Throws<InvalidOperationException>(() => Map(FiscalJobCommands.KdiReport));
        Assert.Throws<InvalidOperationException>(() => Map(FiscalJobCommands.FiscalizeReceipt, xml: " "));
        // An unknown command's error lists the supported commands, starting with cash_balance.
        var unknown = Assert.Throws<InvalidOperationException>(() => Map("print"));
        Assert.Contains("Supported: cash_balance, current_balance, daily_report", unknown.Message);
    }

    [Fact]
    public void PayloadMapperExtractsRacunZahtjevXml()
    {
        var mapper = new DefaultJobPayloadMapper();

        // "xml" takes precedence over racunXml, which is the reverse of the envelope parser's
        // order above.
        Assert.Equal("<x/>", mapper.BuildRacunZahtjevXml("""{"racunXml":"<y/>","xml":"<x/>"}"""));
        Assert.Equal("<z/>", mapper.BuildRacunZahtjevXml("""{"command_payload":{"racunXml":"<z/>"}}"""));
        Assert.Equal("<RacunZahtjev/>", mapper.BuildRacunZahtjevXml("\uFEFF<RacunZahtjev/>"));
        // A null "xml" is an error even when racunXml is present, so it does not fall through to
        // the next field.
        Assert.Throws<InvalidOperationException>(() => mapper.BuildRacunZahtjevXml("""{"xml":null,"racunXml":"<y/>"}"""));
        Assert.Throws<InvalidOperationException>(() => mapper.BuildRacunZahtjevXml("{broken"));
        Assert.Throws<InvalidOperationException>(() => mapper.BuildRacunZahtjevXml("""{"other":1}"""));
        Assert.Throws<InvalidOperationException>(() => mapper.BuildRacunZahtjevXml("<Other/>"));
    }

    [Fact]
    public void DeviceErrorMapperSetsCodeAndRetry()
    {
        // A code starting with ERROR_FISCAL_INVALID is classed as Terminal and not retried.
        var invalid = DeviceErrorMapper.FromVendor("ERROR_FISCAL_INVALID_X");
        Assert.Equal(("Terminal", "ERROR_FISCAL_INVALID_X", false), (invalid.Category, invalid.Code, invalid.Retryable));

        // The second argument is detail. The message joins both parts with ": ", and the code is
        // taken from whichever part looks like an ERROR_ code.
        var password = DeviceErrorMapper.FromVendor("Printer offline", "ERROR_FISCAL_PASSWORD");
        Assert.Equal(("ERROR_FISCAL_PASSWORD", "Printer offline: ERROR_FISCAL_PASSWORD", false), (password.Code, password.Message, password.Retryable));

        // Free text with spaces in both parts gives the generic VENDOR_ERROR, which is Transient
        // and retryable.
        var spaced = DeviceErrorMapper.FromVendor("Paper out", "Cover open");
        Assert.Equal(("Transient", "VENDOR_ERROR", true), (spaced.Category, spaced.Code, spaced.Retryable));

        // A dotted code stands alone in the message, without the detail.
        Assert.Equal("Fiscal.Memory.Full", DeviceErrorMapper.FromVendor("Fiscal.Memory.Full", "Greska").Message);
        Assert.Equal("Unknown device error", DeviceErrorMapper.FromVendor(null).Message);
        Assert.Equal(("Network", "HTTP_ERROR", false), (DeviceErrorMapper.FromHttp("x", false).Category, DeviceErrorMapper.FromHttp("x", false).Code, DeviceErrorMapper.FromHttp("x", false).Retryable));
        Assert.True(DeviceErrorMapper.Timeout().Retryable);
    }

    [Fact]
    public void KasaOdgovorParserReadsAnswersAndTheError()
    {
        static string Reply(string vrsta, string odgovori) =>
            $"<KasaOdgovor><VrstaOdgovora>{vrsta}</VrstaOdgovora><Odgovori>{odgovori}</Odgovori></KasaOdgovor>";
        static string Odg(string naziv, string vrijednost) => $"<Odgovor><Naziv>{naziv}</Naziv><Vrijednost>{vrijednost}</Vrijednost></Odgovor>";

        // The reply kind is trimmed and matched regardless of case. Answer names are keyed
        // regardless of case, so the later BrojRacuna value "2" wins.
        var ok = KasaOdgovorParser.Parse(Reply(" ok ", Odg("BrojRacuna", "1") + Odg("brojracuna", "2")));
        Assert.True(ok.IsOk);
        Assert.Equal("2", ok.Answers["BROJRACUNA"]);

        // The error text comes from a Greska or Kod answer. Failing those, it is the answer name,
        // with the value in brackets when present, then the reply kind itself. Unclosed XML gives
        // a reply that is not OK.
        Assert.Equal("ERROR_FISCAL_PASSWORD", KasaOdgovorParser.Parse(Reply("Greska", Odg("Greska", "ERROR_FISCAL_PASSWORD"))).ErrorMessage);
        Assert.Equal("ERROR_X", KasaOdgovorParser.Parse(Reply("Greska", Odg("Kod", "ERROR_X"))).ErrorMessage);
        Assert.Equal("Nema papira", KasaOdgovorParser.Parse(Reply("Greska", Odg("Nema papira", ""))).ErrorMessage);
        Assert.Equal("Stanje (5)", KasaOdgovorParser.Parse(Reply("Greska", Odg("Stanje", "5"))).ErrorMessage);
        Assert.Equal("Greska", KasaOdgovorParser.Parse(Reply("Greska", "")).ErrorMessage);
        Assert.False(KasaOdgovorParser.Parse("<KasaOdgovor>").IsOk);
    }

    [Fact]
    public void HeartbeatIdentityCompletesPingFromEnrolledFactoryId()
    {
        // The enrolled factory id carries spaces that must be trimmed, and the enrolled FM
        // signature is blank.
        var enrolled = new GatewaySettings { EnrolledIbfm = "AB1", EnrolledFmSignature = "", EnrolledFactoryId = " F1 " };
        FiscalHardwareIdentityOutcome Ping(string ibfm, string fm) =>
            new FiscalHardwareIdentityOutcome.Incomplete { Partial = new FiscalHardwareIdentityPartial(ibfm, fm) };

        var live = new FiscalHardwareIdentity("X", "Y", "Z");
        Assert.Same(live, GatewayHeartbeatIdentity.TryResolve(new FiscalHardwareIdentityOutcome.Ok { Identity = live }, enrolled));
        // An incomplete ping with the enrolled IBFM is completed with the ping's FM signature and
        // the enrolled factory id, "F1".
        Assert.Equal(new FiscalHardwareIdentity("AB1", "FMany", "F1"), GatewayHeartbeatIdentity.TryResolve(Ping("AB1", "FMany"), enrolled));
        // A different IBFM, a missing enrolled factory id, or a device error all give no identity.
        Assert.Null(GatewayHeartbeatIdentity.TryResolve(Ping("AB2", "FM"), enrolled));
        Assert.Null(GatewayHeartbeatIdentity.TryResolve(Ping("AB1", "FM"), new GatewaySettings { EnrolledIbfm = "AB1" }));
        Assert.Null(GatewayHeartbeatIdentity.TryResolve(
            new FiscalHardwareIdentityOutcome.Error { DeviceError = DeviceErrorMapper.Timeout() }, enrolled));
    }

    [Fact]
    public void DeviceBindingNeedsMatchingEnvelopeAndNoLegacySecrets()
    {
        using var gw = new TestGateway(FiscalServerFixture.Port);
        var settings = new FileGatewaySettingsProvider();
        var secrets = new DpapiSecretStore();
        var other = Guid.NewGuid();

        GatewayDeviceRegistrationHelper.PersistDeviceApiKeyBinding(settings, secrets, new DeviceApiKeyEnvelope(other, Guid.NewGuid(), "k2"), settings.Save);
        // Clearing the cache makes the next reads come from disk, so the assertions check what was
        // saved rather than what is in memory.
        FileGatewaySettingsProvider.ResetCache();

        Assert.Equal(other.ToString(), settings.GetCurrent().DeviceId);
        Assert.Equal("k2", secrets.ReadDeviceKey());
        Assert.True(GatewayDeviceRegistrationHelper.HasPersistedDeviceBinding(settings, secrets));

        // The device id is compared as a GUID, so the upper-case form without hyphens still
        // matches.
        settings.GetCurrent().DeviceId = other.ToString("N").ToUpperInvariant();
        Assert.True(GatewayDeviceRegistrationHelper.HasPersistedDeviceBinding(settings, secrets));
        settings.GetCurrent().DeviceId = Guid.NewGuid().ToString();
        Assert.False(GatewayDeviceRegistrationHelper.HasPersistedDeviceBinding(settings, secrets));

        secrets.ClearEnvelope();
        // A secrets file written without an envelope still yields the key, but it does not count
        // as a binding.
        File.WriteAllText(GatewayPaths.SecretsPath, GatewaySecretProtector.Protect("legacy"));
        Assert.True(secrets.HasLegacySecretsWithoutEnvelope());
        Assert.Equal("legacy", secrets.ReadDeviceKey());
        Assert.False(GatewayDeviceRegistrationHelper.HasPersistedDeviceBinding(settings, secrets));
    }
}
