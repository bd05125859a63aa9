// Stand-in for the fiscal server program (galberel.exe) that drives the fiscal printer. It answers the
// driver (007) and the gateway's device client (004) over HTTP/XML and keeps the device's memory in
// process. Usage:
//   GalberelFiscalServer [port] [--operator N=PASSWORD]... [--ibfm X] [--fm6 X] [--fabricki X]
//                        [--greska ERROR_CODE] [--upozorenje TEXT]
// Defaults: port 8085, operator 1 with password 0. --greska puts the device in error (status checks
// answer that code); --upozorenje makes the status check answer OK with that warning; an empty
// --fabricki leaves FabrickiBroj out of OsnovneInformacije.
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Linq;

var port = 8085;
var operators = new Dictionary<string, string>();
string ibfm = "AB000001", fm6 = "FM0001", fabricki = "GB0001", greska = "", upozorenje = "";
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--operator":
            var op = args[++i].Split('=', 2);
            operators[op[0]] = op.Length > 1 ? op[1] : "";
            break;
        case "--ibfm": ibfm = args[++i]; break;
        case "--fm6": fm6 = args[++i]; break;
        case "--fabricki": fabricki = args[++i]; break;
        case "--greska": greska = args[++i]; break;
        case "--upozorenje": upozorenje = args[++i]; break;
        default: port = int.Parse(args[i], CultureInfo.InvariantCulture); break;
    }
}
if (operators.Count == 0)
    operators["1"] = "0";

var device = new FiscalDevice(operators, ibfm, fm6, fabricki, greska, upozorenje);
using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"Galberel fiscal server stand-in listening on http://127.0.0.1:{port}/");

while (true)
{
    var context = await listener.GetContextAsync();
    string body;
    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        body = await reader.ReadToEndAsync();
    var method = context.Request.Url!.Segments[^1].Trim('/');
    XElement reply;
    try
    {
        reply = device.Handle(method.ToLowerInvariant(), string.IsNullOrWhiteSpace(body) ? new XElement("Prazno") : XDocument.Parse(body).Root!);
    }
    catch (Exception ex) when (ex is System.Xml.XmlException or FormatException)
    {
        reply = FiscalDevice.Greska("ERROR_FISCAL_INVALID");
    }
    var bytes = Encoding.UTF8.GetBytes(new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + reply);
    Console.WriteLine($"{method} -> {Summary(reply)}");
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.ContentLength64 = bytes.Length;
    await context.Response.OutputStream.WriteAsync(bytes);
    context.Response.Close();
}

static string Summary(XElement reply) => reply.Name.LocalName == "KasaOdgovor"
    ? string.Join(" ", reply.Elements().Where(e => e.Name.LocalName == "VrstaOdgovora").Select(e => e.Value)
        .Concat(reply.Descendants("Odgovor").Select(o => $"{o.Element("Naziv")?.Value}={o.Element("Vrijednost")?.Value}")))
    : reply.ToString(SaveOptions.DisableFormatting);

/// <summary>The printer's memory and the answers to each address of the fiscal server.</summary>
sealed class FiscalDevice(Dictionary<string, string> operators, string ibfm, string fm6, string fabricki, string greska, string upozorenje)
{
    static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
    static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    readonly SortedDictionary<double, XElement> _artikli = new();
    readonly Dictionary<string, int> _brojaci = new();
    readonly Dictionary<string, double> _kasa = new();
    readonly SortedDictionary<string, XElement> _kupci = new();
    OtvoreniRacun? _racun;
    string _linija1 = "", _linija2 = "";

    sealed class OtvoreniRacun(bool reklamirani)
    {
        public bool Reklamirani { get; } = reklamirani;
        public List<XElement> Stavke { get; } = new();
        public double Placeno { get; set; }
    }

    public XElement Handle(string method, XElement request) => method switch
    {
        "inicijalizacija" or "inicijalizacija2" =>
            operators.TryGetValue(Text(request, "BrojOperatora"), out var lozinka) && lozinka == Text(request, "Lozinka")
                ? Ok() : Greska("ERROR_FISCAL_PASSWORD"),
        "napustifiskalniprinter" => Ok(),
        "promjenirezimrada" => Parametar(request, "RezimRada") is var rezim && rezim != "" ? Ok(("RezimRada", rezim)) : Greska("ERROR_FISCAL_INVALID"),
        "resetzahtjevanaserveru" or "prekiniracun" => Zatvori(),
        "ping" => Ok(("IBFM4", ibfm), ("FM6", fm6)),
        "osnovneinformacije" => Ok(new[] { ("IBFM", ibfm), ("FM6", fm6), ("FabrickiBroj", fabricki) }.Where(a => a.Item2 != "").ToArray()),
        "testirajgalberelfiscalserver" => Ok(),
        "provjeristatusuredjaja" => greska != "" ? Greska(greska)
            : upozorenje != "" ? Ok(("Upozorenje", upozorenje)) : Ok(("Status", "OK")),
        "citajdatumivrijeme" => Ok(("Datum", DateTime.Now.ToString("dd.MM.yyyy", Inv)), ("Vrijeme", DateTime.Now.ToString("HH:mm:ss", Inv))),

        "upisiartikal" => Upisi(Objekat(request)),
        "upisiartikle" => UpisiSve(Objekat(request).Descendants().Where(e => e.Name.LocalName == "Artikal").ToList()),
        "citajartikal" => Artikal(Broj(request.Value)),
        "citajartikal2" => Artikal(Broj(Text(request, "Sifra"))),
        "citajartikle" => ListaArtikala(Raspon(request).Select(s => _artikli[s])),
        "citajsveartikle" => ListaArtikala(_artikli.Values),
        "upisikupca" => UpisiKupca(Objekat(request)),
        "citajsvekupce" => new XElement("ListaKupaca", new XElement("Kupci", _kupci.Values.Select(k => new XElement(k)))),
        "validirajartikle" => ListaArtikala(request.Descendants().Where(e => e.Name.LocalName == "Artikal" && Validan(e))),
        "resetujartikle" => Resetuj(Raspon(request)),
        "brojartikala" => new XElement("long", _artikli.Count),
        "maxbrojstavkiporacunu" => new XElement("long", 500),
        "sljedeciplu" => new XElement("long", SljedeciPlu(long.Parse(request.Value, Inv))),

        "zapocninoviracun" => Otvori(false),
        "zapocninovireklamiraniracun" => Otvori(true),
        "dodajkupca" => _racun is null ? Greska("ERROR_FISCAL_INVALID") : Ok(),
        "dodajstavkuracuna" => DodajStavku(request),
        "brisistavkuracuna" => BrisiStavku(request),
        "dodajvrstuplacanja" => Placanje(request),
        "iznosracuna" => new XElement("double", Ukupno(_racun?.Stavke ?? new List<XElement>()).ToString("0.00", Inv)),
        "stampatifiskalniracun" => Stampaj(Stavke(request), "Racun"),
        "stampatireklamiraniracun" => Stampaj(Stavke(request), "ReklamiraniRacun"),
        "stampatiduplikatfiskalnogracuna" => Duplikat(request, "Racun"),
        "stampatiduplikatreklamiranogracuna" => Duplikat(request, "ReklamiraniRacun"),

        "stampatidnevniizvjestaj" or "stampatipresjekstanja" or "stampatiperiodicniizvjestaj" => Izvjestaj(method),
        "stampatiduplikatdnevnogizvjestaja" => Broj(Parametar(request, "BrojDnevnogIzvjestaja")) is var b && b >= 1 && b <= Brojac("stampatidnevniizvjestaj")
            ? Ok(("BrojIzvjestaja", b.ToString(Inv))) : Greska("ERROR_FISCAL_INVALID"),
        "stampatiduplikatpresjekastanja" => Ok(("BrojIzvjestaja", Brojac("stampatipresjekstanja").ToString(Inv))),
        "stampatiduplikatperiodicnogizvjestaja" => Ok(("BrojIzvjestaja", Brojac("stampatiperiodicniizvjestaj").ToString(Inv))),
        "stampatinefiskalnidokument" => Nefiskalni(Parametar(request, "Text")),
        "unosnovca" => Novac(request, 1),
        "povratnovca" => Novac(request, -1),
        "upisinadisplej" => Displej(Text(request, "Naziv"), $"{Text(request, "Kolicina")} X {Text(request, "Cijena")}"),
        "upisinadisplej2" => Displej(Parametar(request, "linija1"), Parametar(request, "linija2")),
        _ => Greska("ERROR_FISCAL_INVALID")
    };

    public static XElement Greska(string kod) => Odgovor("Greska", new[] { ("Greska", kod) });

    static XElement Ok(params (string Naziv, string Vrijednost)[] odgovori) => Odgovor("OK", odgovori);

    /// <summary>The driver's KasaOdgovor as XmlSerializer writes it, so the driver reads it back.</summary>
    static XElement Odgovor(string vrsta, (string Naziv, string Vrijednost)[] odgovori) =>
        new("KasaOdgovor", new XAttribute(XNamespace.Xmlns + "xsi", Xsi), new XAttribute(XNamespace.Xmlns + "xsd", Xsd),
            new XElement("VrstaOdgovora", vrsta),
            new XElement("Odgovori", odgovori.Select(o => new XElement("Odgovor",
                new XElement("Naziv", o.Naziv),
                new XElement("Vrijednost", new XAttribute(Xsi + "type", "xsd:string"), o.Vrijednost)))));

    static IEnumerable<XElement> Svi(XElement e, string naziv) =>
        e.DescendantsAndSelf().Where(d => string.Equals(d.Name.LocalName, naziv, StringComparison.OrdinalIgnoreCase));

    static string Text(XElement e, string naziv) => Svi(e, naziv).FirstOrDefault()?.Value.Trim() ?? "";

    static string Parametar(XElement request, string naziv) =>
        Svi(request, "Parametar").FirstOrDefault(p => Text(p, "Naziv") == naziv) is { } p ? Text(p, "Vrijednost") : "";

    static double Broj(string s) =>
        double.TryParse(s.Replace(',', '.'), NumberStyles.Float, Inv, out var d) ? d : double.NaN;

    static XElement Objekat(XElement request) => Svi(request, "NoviObjekat").FirstOrDefault() ?? request;

    int Brojac(string naziv) => _brojaci.GetValueOrDefault(naziv);

    int Sljedeci(string naziv) => _brojaci[naziv] = Brojac(naziv) + 1;

    static bool Validan(XElement artikal) =>
        Broj(Text(artikal, "Sifra")) > 0 && Text(artikal, "Naziv") != "" && Broj(Text(artikal, "Cijena")) >= 0;

    XElement Upisi(XElement artikal)
    {
        var sifra = Broj(Text(artikal, "Sifra"));
        if (double.IsNaN(sifra))
            return Greska("ERROR_FISCAL_INVALID");
        if (Text(artikal, "Naziv") == "")
            _artikli.Remove(sifra);
        else
            _artikli[sifra] = new XElement("Artikal", artikal.Elements());
        return Ok(("Sifra", sifra.ToString(Inv)));
    }

    XElement UpisiSve(List<XElement> artikli)
    {
        var odgovori = artikli.ConvertAll(Upisi);
        return odgovori.FirstOrDefault(o => o.Element("VrstaOdgovora")!.Value != "OK") ?? Ok(("Upisano", odgovori.Count.ToString(Inv)));
    }

    XElement UpisiKupca(XElement kupac)
    {
        var idbroj = Text(kupac, "IDbroj");
        if (idbroj == "")
            return Greska("ERROR_FISCAL_INVALID");
        _kupci[idbroj] = new XElement("Kupac", kupac.Elements());
        return Ok(("IDbroj", idbroj));
    }

    XElement Artikal(double sifra) => _artikli.TryGetValue(sifra, out var a) ? new XElement(a) : new XElement("Artikal");

    static XElement ListaArtikala(IEnumerable<XElement> artikli) =>
        new("ListaArtikala", new XElement("Artikli", artikli.Select(a => new XElement("Artikal", a.Elements()))));

    List<double> Raspon(XElement request)
    {
        var granice = request.Elements().Select(e => Broj(e.Value)).ToList();
        return _artikli.Keys.Where(s => s >= granice[0] && s <= granice[1]).ToList();
    }

    XElement Resetuj(List<double> sifre)
    {
        sifre.ForEach(s => _artikli.Remove(s));
        return Ok(("Obrisano", sifre.Count.ToString(Inv)));
    }

    long SljedeciPlu(long od)
    {
        while (_artikli.ContainsKey(od))
            od++;
        return od;
    }

    XElement Otvori(bool reklamirani)
    {
        _racun = new OtvoreniRacun(reklamirani);
        return Ok();
    }

    XElement Zatvori()
    {
        _racun = null;
        return Ok();
    }

    /// <summary>A receipt's items are the elements that have a Kolicina child.</summary>
    static List<XElement> Stavke(XElement request) =>
        request.Descendants().Where(e => e.Elements().Any(c => c.Name.LocalName == "Kolicina")).ToList();

    static (string Sifra, double Cijena, double Kolicina, double Rabat) Podaci(XElement stavka)
    {
        var cijena = stavka.Element("Cijena") ?? Svi(stavka, "Cijena").FirstOrDefault();
        var rabat = Broj(Text(stavka, "Rabat"));
        return (Text(stavka, "Sifra"), Broj(cijena?.Value ?? ""), Broj(Text(stavka, "Kolicina")), double.IsNaN(rabat) ? 0 : rabat);
    }

    /// <summary>Sum of price × quantity × (1 − discount/100) over the items, 2 decimals.</summary>
    static double Ukupno(IEnumerable<XElement> stavke) =>
        Math.Round(stavke.Select(Podaci).Sum(p => p.Cijena * p.Kolicina * (1 - p.Rabat / 100)), 2);

    XElement DodajStavku(XElement request)
    {
        var stavka = Stavke(request).FirstOrDefault();
        if (_racun is null || stavka is null || double.IsNaN(Podaci(stavka).Cijena) || double.IsNaN(Podaci(stavka).Kolicina))
            return Greska("ERROR_FISCAL_INVALID");
        _racun.Stavke.Add(stavka);
        return Ok(("Iznos", Ukupno(_racun.Stavke).ToString("0.00", Inv)));
    }

    XElement BrisiStavku(XElement request)
    {
        var trazena = Stavke(request).Select(Podaci).FirstOrDefault();
        var stavka = _racun?.Stavke.FirstOrDefault(s => Podaci(s) == trazena);
        if (stavka is null)
            return Greska("ERROR_FISCAL_INVALID");
        _racun!.Stavke.Remove(stavka);
        return Ok(("Iznos", Ukupno(_racun.Stavke).ToString("0.00", Inv)));
    }

    /// <summary>
    /// A payment of 0 (the rest of the amount), or payments that reach the total, close the receipt
    /// opened item by item and print it.
    /// </summary>
    XElement Placanje(XElement request)
    {
        var iznos = Broj(Text(request, "Iznos"));
        if (_racun is null || double.IsNaN(iznos) || iznos < 0)
            return Greska("ERROR_FISCAL_INVALID");
        _racun.Placeno += iznos;
        if (iznos != 0 && _racun.Placeno < Ukupno(_racun.Stavke))
            return Ok(("Preostalo", (Ukupno(_racun.Stavke) - _racun.Placeno).ToString("0.00", Inv)));
        var racun = _racun;
        _racun = null;
        return Stampaj(racun.Stavke, racun.Reklamirani ? "ReklamiraniRacun" : "Racun");
    }

    XElement Stampaj(List<XElement> stavke, string vrsta)
    {
        if (stavke.Count == 0 || stavke.Select(Podaci).Any(p => double.IsNaN(p.Cijena) || double.IsNaN(p.Kolicina)))
            return Greska("ERROR_FISCAL_INVALID");
        var sada = DateTime.Now;
        return Ok(("BrojRacuna", Sljedeci(vrsta).ToString(Inv)),
            ("Datum", sada.ToString("dd.MM.yyyy", Inv)),
            ("Vrijeme", sada.ToString("HH:mm:ss", Inv)),
            ("UkupanIznos", Ukupno(stavke).ToString("0.00", Inv)));
    }

    XElement Duplikat(XElement request, string vrsta)
    {
        var broj = Broj(Parametar(request, "BrojRacuna"));
        return broj >= 1 && broj <= Brojac(vrsta) ? Ok(("BrojRacuna", broj.ToString(Inv))) : Greska("ERROR_FISCAL_INVALID");
    }

    XElement Izvjestaj(string vrsta) => Ok(("BrojIzvjestaja", Sljedeci(vrsta).ToString(Inv)));

    XElement Nefiskalni(string tekst)
    {
        if (tekst == "")
            return Greska("ERROR_FISCAL_INVALID");
        Console.WriteLine(tekst);
        return Ok();
    }

    XElement Novac(XElement request, int smjer)
    {
        var oznaka = Text(request, "Oznaka");
        var iznos = Broj(Text(request, "Iznos"));
        var stanje = _kasa.GetValueOrDefault(oznaka) + smjer * iznos;
        if (double.IsNaN(iznos) || iznos <= 0 || stanje < 0)
            return Greska("ERROR_FISCAL_INVALID");
        _kasa[oznaka] = stanje;
        return Ok(("Stanje", stanje.ToString("0.00", Inv)));
    }

    XElement Displej(string linija1, string linija2)
    {
        (_linija1, _linija2) = (linija1, linija2);
        Console.WriteLine($"[{_linija1}] [{_linija2}]");
        return Ok();
    }
}
