/*
 * Calls the GalberelFiskalniPrinter driver directly against the fiscal server on its default port.
 * The "fiscal server" collection keeps these tests from running in parallel with the other classes
 * sharing that server. They cover a receipt built call by call, an item-by-item sale, refusals,
 * article write and delete, operator login, and the error when no server listens.
 */
using System.Linq;
using Galberel.Fiscal.Driver;
using Xunit;

namespace Galberel.Tests
{
    [Collection("fiscal server")]
    public class DriverTests
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own driver
        /// object.
        /// </summary>
        readonly GalberelFiskalniPrinter _printer = new GalberelFiskalniPrinter("localhost", FiscalServer.DefaultPort);

        /// <summary>
        /// Single throws when the answer name is missing or repeated, so such a reply fails the
        /// test.
        /// </summary>
        static string Answer(KasaOdgovor odgovor, string naziv)
        {
            return odgovor.Odgovori.Single(o => o.Naziv == naziv).Vrijednost.ToString();
        }

        [Fact]
        public void WholeReceiptAnswersNumberAndTotalOfItsItems()
        {
            Assert.Equal(VrsteOdgovora.OK, _printer.ZapocniNoviRacun(1).VrstaOdgovora);
            _printer.DodajStavkuRacuna("10", "Hljeb", "kom", VrstePoreskihStopa.E_Opca_poreska_stopa_PDV, 1.5, 2, 0);
            _printer.DodajStavkuRacuna("11", "Mlijeko", "l", VrstePoreskihStopa.E_Opca_poreska_stopa_PDV, 2.2, 1, 0);
            _printer.DodajStavkuRacuna("12", "Sir", "kg", VrstePoreskihStopa.E_Opca_poreska_stopa_PDV, 10, 0.5, 10);
            _printer.BrisiStavkuRacuna("11", "Mlijeko", "l", VrstePoreskihStopa.E_Opca_poreska_stopa_PDV, 2.2, 1, 0);
            _printer.DodajKupca("4200000000001", "Firma d.o.o.", "Ulica 1", "71000", "Sarajevo");
            // Field reads the printer's private _racun by name, showing that DodajKupca stores the
            // customer on the open receipt.
            Assert.Equal("4200000000001", MessageBoxes.Field<Racun>(_printer, "_racun").Kupac.IDbroj);

            // Adding the payment closes the receipt and returns its totals. Hljeb is 1.5×2 = 3,
            // Mlijeko was added and then removed, and Sir is 10×0.5 = 5 less 10% rabat = 4.5, so
            // the total is 7.50.
            KasaOdgovor odgovor = _printer.DodajVrstuPlacanja(VrstePlacanja.Gotovina, 0);

            Assert.Equal(VrsteOdgovora.OK, odgovor.VrstaOdgovora);
            Assert.Equal("7.50", Answer(odgovor, "UkupanIznos"));
            Assert.True(int.Parse(Answer(odgovor, "BrojRacuna")) > 0);
            // The receipt number is parsed as a double because that is the parameter type of the
            // duplicate call.
            Assert.Equal(VrsteOdgovora.OK, _printer.StampatiDuplikatFiskalnogRacuna(double.Parse(Answer(odgovor, "BrojRacuna"))).VrstaOdgovora);
        }

        [Fact]
        public void ReceiptWithoutItemsIsRefused()
        {
            KasaOdgovor odgovor = _printer.StampatiFiskalniRacun(new Racun());

            Assert.Equal(VrsteOdgovora.Greska, odgovor.VrstaOdgovora);
            Assert.Equal("ERROR_FISCAL_INVALID", Answer(odgovor, "Greska"));
        }

        [Fact]
        public void ItemByItemReceiptWithAnItemRemoved()
        {
            _printer.PromijeniRezimProdaje(RezimProdaje.StampaStavkaPoStavka);
            Assert.Equal(VrsteOdgovora.OK, _printer.ZapocniNoviReklamiraniRacun(5).VrstaOdgovora);
            _printer.DodajStavkuRacuna("20", "Kafa", "kom", VrstePoreskihStopa.E_Opca_poreska_stopa_PDV, 3, 2, 0);
            _printer.DodajStavkuRacuna("21", "Sok", "kom", VrstePoreskihStopa.E_Opca_poreska_stopa_PDV, 2.5, 1, 0);
            Assert.Equal(VrsteOdgovora.OK, _printer.BrisiStavkuRacuna("20", "Kafa", "kom", VrstePoreskihStopa.E_Opca_poreska_stopa_PDV, 3, 2, 0).VrstaOdgovora);
            // Removing Kafa (3×2) leaves only Sok at 2.5×1.
            Assert.Equal(2.5, _printer.IznosRacuna());

            KasaOdgovor odgovor = _printer.DodajVrstuPlacanja(VrstePlacanja.Gotovina, 0);

            Assert.Equal("2.50", Answer(odgovor, "UkupanIznos"));
            // Once paid, the receipt accepts no more items.
            Assert.Equal(VrsteOdgovora.Greska, _printer.DodajStavkuRacuna("20", "Kafa", "kom", VrstePoreskihStopa.E_Opca_poreska_stopa_PDV, 3, 2, 0).VrstaOdgovora);
        }

        [Fact]
        public void ArticleIsWrittenReadBackAndDeleted()
        {
            var artikal = new Artikal { Sifra = "501", Naziv = "Voda", JM = "l", Cijena = 1.2, Stopa = VrstePoreskihStopa.K_Poreska_stopa_PDV_za_artikle_oslobodjene_PDV };

            Assert.Equal(VrsteOdgovora.OK, _printer.UpisiArtikal(artikal).VrstaOdgovora);
            Artikal procitan = _printer.CitajArtikal(501);
            Assert.Equal("Voda", procitan.Naziv);
            Assert.Equal(VrstePoreskihStopa.K_Poreska_stopa_PDV_za_artikle_oslobodjene_PDV, procitan.Stopa);
            Assert.Contains(_printer.CitajArtikle(500, 510).Artikli, a => a.Sifra == "501");
            // The next free code after 501 is expected to be 502 once 501 is written.
            Assert.Equal(502, _printer.SljedeciPLU(501));

            // Writing the article again with an empty name removes it: reading it gives a null
            // name, and the range read finds nothing.
            artikal.Naziv = "";
            _printer.UpisiArtikal(artikal);

            Assert.Null(_printer.CitajArtikal(501).Naziv);
            Assert.Empty(_printer.CitajArtikle(500, 510).Artikli);
        }

        [Fact]
        public void WorkModeChangeSendsTheMode()
        {
            Assert.True(_printer.PromjeniRezimRada(RezimRada.StampaIRadSaBazom));
        }

        [Fact]
        public void WrongOperatorPasswordIsRefused()
        {
            Assert.False(_printer.Inicijalizacija("localhost", FiscalServer.DefaultPort, 1, "pogresna"));
            Assert.Equal("ERROR_FISCAL_PASSWORD", Answer(_printer.Inicijalizacija2("localhost", FiscalServer.DefaultPort, 2, "0"), "Greska"));
            Assert.True(_printer.Inicijalizacija("localhost", FiscalServer.DefaultPort, 1, "0"));
        }

        [Fact]
        public void ServerNotRunningGivesGreska305()
        {
            // Nothing listens on port 1, so the call cannot connect, and the error code comes back
            // as the first answer's value.
            var printer = new GalberelFiskalniPrinter("localhost", 1);

            KasaOdgovor odgovor = printer.OsnovneInformacije();

            Assert.Equal(VrsteOdgovora.Greska, odgovor.VrstaOdgovora);
            Assert.Equal(305, odgovor.Odgovori[0].Vrijednost);
        }
    }
}
