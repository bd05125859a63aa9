/*
 * Drives the example program's main window and checks the driver calls it relies on, against the
 * shared fiscal server. Dialog texts are captured by MessageBoxes. Output the program writes
 * through Trace is collected in _debug by a listener. Trace.Listeners is process-wide, so the
 * constructor adds the listener and Dispose removes it again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galberel.Fiscal.Driver;
using Galberel.Fiscal.Primjer;
using Xunit;

namespace Galberel.Tests
{
    /// <summary>The example program's buttons that need no database, and the driver calls it was written against.</summary>
    [Collection("fiscal server")]
    public class PrimjerTests : IDisposable
    {
        readonly DefaultFiscalServer _server;
        readonly frmMain _main = new frmMain();
        readonly MessageBoxes _boxes = new MessageBoxes();
        readonly StringWriter _debug = new StringWriter();
        readonly TextWriterTraceListener _listener;
        readonly GalberelFiskalniPrinter _printer = new GalberelFiskalniPrinter("localhost", FiscalServer.DefaultPort);

        public PrimjerTests(DefaultFiscalServer server)
        {
            _server = server;
            _listener = new TextWriterTraceListener(_debug);
            Trace.Listeners.Add(_listener);
            _main.Show();
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(_listener);
            _boxes.Dispose();
            _main.Dispose();
        }

        void Click(string button)
        {
            MessageBoxes.Field<Button>(_main, button).PerformClick();
            // Flushing moves buffered trace text into _debug before the assertions read it.
            _listener.Flush();
        }

        [Fact]
        public void ServerTestAndDeviceStatusShowOk()
        {
            Click("btnTestServer");
            Click("btnStatusUredjaja");

            Assert.Equal(new[] { "OK", "OK" }, _boxes.Texts);
        }

        [Fact]
        public void DeviceStatusIsSuccessWarningOrError()
        {
            Assert.Equal(StatusUredjaja.USPJEH, _printer.ProvjeriStatusUredjaja());
            // Two more servers, on 8091 and 8092, are started with arguments that make them report
            // a warning and an error; both run only inside the using block.
            using (new FiscalServer(8091, "--upozorenje PAPIR_PRI_KRAJU"))
            using (new FiscalServer(8092, "--greska ERROR_FISCAL_MEMORY"))
            {
                Assert.Equal(StatusUredjaja.UPOZORENJE, new GalberelFiskalniPrinter("localhost", 8091).ProvjeriStatusUredjaja());
                Assert.Equal(StatusUredjaja.GRESKA, new GalberelFiskalniPrinter("localhost", 8092).ProvjeriStatusUredjaja());
                // Testing the server still answers OK while the device reports an error.
                Assert.Equal(VrsteOdgovora.OK, new GalberelFiskalniPrinter("localhost", 8092).TestirajGalberelFiscalServer().VrstaOdgovora);
            }
            // After the 8092 server is disposed, the unreachable port also reads as GRESKA.
            Assert.Equal(StatusUredjaja.GRESKA, new GalberelFiskalniPrinter("localhost", 8092).ProvjeriStatusUredjaja());
        }

        [Fact]
        public void ReadAllArticlesAndCustomersAndDailyReport()
        {
            _printer.UpisiArtikal(new Artikal { Sifra = "401", Naziv = "Cokolada", Cijena = 2 });
            Assert.Equal(VrsteOdgovora.OK, _printer.UpisiKupca(new Kupac { IDbroj = "4200000000402", Naziv = "Kupac Primjer", PostanskiBroj = "78000" }).VrstaOdgovora);

            Click("btnCitajSveArtikle");
            Click("btnUcitajSveKupce");
            Click("btnDnevniIzvjestaj");

            // The trace output is split into whole lines, so each name must appear as a line of
            // its own.
            string[] lines = _debug.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Contains("Cokolada", lines);
            Assert.Contains("Kupac Primjer", lines);
            // The daily report is clicked last, so its OK is the final non-empty line.
            Assert.Equal("OK", lines.Last(l => l != ""));
            Assert.Contains("StampatiDnevniIzvjestaj -> OK BrojIzvjestaja=", _server.Output);
            Assert.Equal("78000", _printer.CitajSveKupce().Kupci.Single(k => k.IDbroj == "4200000000402").PostanskiBroj);
        }

        [Fact]
        public void ItemByItemReceiptFromRacunIsClosedByItsPayments()
        {
            var racun = new Racun { Kupac = new Kupac { IDbroj = "4200000000403", Naziv = "K" } };
            Assert.Equal(VrsteOdgovora.OK, _printer.ZapocniNoviRacun(racun).VrstaOdgovora);
            _printer.DodajStavkuRacunaIPrintaj(new RacunStavka { artikal = new Artikal { Sifra = "1", Cijena = 10 }, Kolicina = 2 });
            _printer.DodajStavkuRacunaIPrintaj(new RacunStavka { artikal = new Artikal { Sifra = "2", Cijena = 5 }, Kolicina = 1, Rabat = 20 });
            // The payments go onto the Racun object after the receipt was started, and ZavrsiRacun
            // is expected to close the receipt with them.
            racun.DodajVrstuPlacanja(VrstePlacanja.KreditnomKarticom, 10);
            racun.DodajVrstuPlacanja(VrstePlacanja.Gotovina, 0.0);

            KasaOdgovor odgovor = _printer.ZavrsiRacun();

            Assert.Equal(VrsteOdgovora.OK, odgovor.VrstaOdgovora);
            // 10×2 = 20, plus 5×1 less 20% rabat = 4, gives 24.00.
            Assert.Equal("24.00", odgovor.Odgovori.Single(o => o.Naziv == "UkupanIznos").Vrijednost);
            // A closed receipt accepts no more items.
            Assert.Equal(VrsteOdgovora.Greska, _printer.DodajStavkuRacunaIPrintaj(new RacunStavka { artikal = new Artikal { Sifra = "1", Cijena = 1 }, Kolicina = 1 }).VrstaOdgovora);
        }
    }
}
