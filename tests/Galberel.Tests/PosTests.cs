/*
 * Drives the POS main window and its article, client and receipt controls through their private
 * fields, the way a clerk's clicks and Enter keys would. Results are checked through dialog texts
 * captured by MessageBoxes, the driver's view of the server, and the server's output log. Each
 * test runs in a fresh temporary working directory, so files such as klijenti.dat start absent.
 * The constructor switches into that directory; Dispose switches back and deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Galberel.Fiscal.Driver;
using Galberel.Fiscal.POS;
using Xunit;

namespace Galberel.Tests
{
    /// <summary>Drives the POS controls as the main window builds them, against the fiscal-server stand-in.</summary>
    [Collection("fiscal server")]
    public class PosTests : IDisposable
    {
        readonly DefaultFiscalServer _server;
        /// <summary>
        /// CurrentDirectory is process-wide, so the old value is kept for Dispose to put back.
        /// </summary>
        readonly string _oldDir = Environment.CurrentDirectory;
        /// <summary>
        /// The GUID in N format gives a new folder name for each test instance.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "pos" + Guid.NewGuid().ToString("N"));
        readonly frmMain _main = new frmMain();
        readonly GalberelFiskalniPrinter _printer = new GalberelFiskalniPrinter("localhost", FiscalServer.DefaultPort);
        readonly MessageBoxes _boxes = new MessageBoxes();

        public PosTests(DefaultFiscalServer server)
        {
            _server = server;
            Directory.CreateDirectory(_dir);
            Environment.CurrentDirectory = _dir;
            // PerformClick only raises Click on a control that can be selected, which requires it
            // to be shown, so the window is shown before any test clicks.
            _main.Show();
        }

        public void Dispose()
        {
            _boxes.Dispose();
            _main.Dispose();
            // The old directory is restored before deleting, because Windows will not delete a
            // directory that is a process's current directory.
            Environment.CurrentDirectory = _oldDir;
            Directory.Delete(_dir, true);
        }

        static T Field<T>(object o, string name)
        {
            return MessageBoxes.Field<T>(o, name);
        }

        List<string> _messages
        {
            get { return _boxes.Texts; }
        }

        T Open<T>(string menu) where T : Control
        {
            // The menu text must match exactly one top-level item; Single throws when there are
            // none or several.
            _main.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == menu).PerformClick();
            // Returns the control _main.Current holds after the click; a wrong T throws
            // InvalidCastException.
            return (T)_main.Current;
        }

        static void Click(Control control, string button)
        {
            Field<Button>(control, button).PerformClick();
        }

        static void Enter(Control control, string textBox, string text)
        {
            TextBox box = Field<TextBox>(control, textBox);
            box.Text = text;
            // OnKeyPress is protected, so it is invoked by reflection with a carriage return,
            // which runs the box's KeyPress handlers as if Enter were pressed.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(box, new object[] { new KeyPressEventArgs('\r') });
        }

        [Fact]
        public void ArticlesAreSavedReadByCodeRangeAndPrinted()
        {
            var artikli = Open<ucArtikli>("Artikli");
            var bind = Field<BindingSource>(artikli, "bind");
            bind.Add(new Artikal { Sifra = "301", Naziv = "Burek", JM = "kom", Cijena = 3.5, Stopa = VrstePoreskihStopa.E_Opca_poreska_stopa_PDV });
            bind.Add(new Artikal { Sifra = "302", Naziv = "Jogurt", JM = "l", Cijena = 1.1, Stopa = VrstePoreskihStopa.E_Opca_poreska_stopa_PDV });
            // All rows are selected, since both articles are expected to reach the printer on
            // save.
            Field<DataGridView>(artikli, "dgMain").SelectAll();

            Click(artikli, "btnSave");

            Assert.Equal("Artikli spremljeni.", _messages.Last());
            Assert.Equal("Jogurt", _printer.CitajArtikal(302).Naziv);

            artikli = Open<ucArtikli>("Artikli");
            Field<TextBox>(artikli, "txtOd").Text = "300";
            Field<TextBox>(artikli, "txtDo").Text = "305";
            Click(artikli, "btnReadFromFP");
            // The range 300 to 305 must bring back exactly 301 and 302, in code order.
            Assert.Equal(new[] { "301", "302" }, Field<List<Artikal>>(artikli, "_list").Select(a => a.Sifra));

            Click(artikli, "btnPrint");
            // The printed entry is the name, a line break, then the code, the rate letter and the
            // price.
            Assert.Contains("Jogurt" + Environment.NewLine + "302 Stopa:E Cijena: 1.1", _server.Output);
        }

        [Fact]
        public void SelectedArticlesAreDeleted()
        {
            _printer.UpisiArtikal(new Artikal { Sifra = "311", Naziv = "Pita", Cijena = 2 });
            _printer.UpisiArtikal(new Artikal { Sifra = "312", Naziv = "Sok", Cijena = 1 });
            var artikli = Open<ucArtikli>("Artikli");
            Field<TextBox>(artikli, "txtOd").Text = "311";
            Field<TextBox>(artikli, "txtDo").Text = "312";
            Click(artikli, "btnReadFromFP");
            var grid = Field<DataGridView>(artikli, "dgMain");
            grid.ClearSelection();
            // Only the first row, code 311, is selected, so only that article may be deleted.
            grid.Rows[0].Selected = true;

            Click(artikli, "btnDelete");

            // The exact list shows the confirmation was accepted and no other dialog appeared.
            Assert.Equal(new[] { "Izbrisati artikle?", "Artikli izbrisani." }, _messages);
            Assert.Null(_printer.CitajArtikal(311).Naziv);
            Assert.Equal("Sok", _printer.CitajArtikal(312).Naziv);
        }

        /// <summary>
        /// Opens Klijenti, adds one customer and saves it, which writes klijenti.dat in the test
        /// folder.
        /// </summary>
        ucKlijenti SaveClient()
        {
            var klijenti = Open<ucKlijenti>("Klijenti");
            Field<BindingSource>(klijenti, "bind").Add(new Kupac { IDbroj = "4200000000001", Naziv = "Firma d.o.o.", Adresa = "Ulica 1", PostanskiBroj = "71000", Grad = "Sarajevo" });
            Click(klijenti, "btnSave");
            return klijenti;
        }

        [Fact]
        public void ClientsAreSavedToFileAndLoadedBack()
        {
            var klijenti = Open<ucKlijenti>("Klijenti");
            Field<TextBox>(klijenti, "txtOd").Text = "";
            // With txtOd empty and no klijenti.dat yet, the read shows a message naming the file,
            // and afterwards the button text must not contain Zaustavi.
            Click(klijenti, "btnReadFromFP");
            Assert.Contains("klijenti.dat", _messages.Last());
            Assert.DoesNotContain("Zaustavi", Field<Button>(klijenti, "btnReadFromFP").Text);

            SaveClient();
            Assert.True(File.Exists("klijenti.dat"));

            klijenti = Open<ucKlijenti>("Klijenti");
            Field<TextBox>(klijenti, "txtOd").Text = "";
            Click(klijenti, "btnReadFromFP");

            DataGridViewRow row = Field<DataGridView>(klijenti, "dgMain").Rows[0];
            // The Sifra column holds the customer's IDbroj.
            Assert.Equal("4200000000001", row.Cells["Sifra"].Value);
            Assert.Equal("Sarajevo", row.Cells["Grad"].Value);
        }

        /// <summary>
        /// Picks the refund or the ordinary receipt, puts 1 in txtReklamiraniRacun, and starts a
        /// new receipt.
        /// </summary>
        ucRacun NewReceipt(bool reklamirani)
        {
            var racun = Open<ucRacun>("Račun");
            Field<RadioButton>(racun, reklamirani ? "rbReklamirani" : "rbFiskalni").Checked = true;
            Field<TextBox>(racun, "txtReklamiraniRacun").Text = "1";
            Click(racun, "btnNew");
            return racun;
        }

        /// <summary>
        /// Order matters: Enter on txtSifra looks up the article, txtRabat is set next, and Enter
        /// on txtKolicina adds the line with that rabat.
        /// </summary>
        static void Sell(ucRacun racun, string sifra, string kolicina, string rabat)
        {
            Enter(racun, "txtSifra", sifra);
            Field<TextBox>(racun, "txtRabat").Text = rabat;
            Enter(racun, "txtKolicina", kolicina);
        }

        [Fact]
        public void ReceiptLooksUpArticlesAddsItemsShowsTotalAndPrints()
        {
            _printer.UpisiArtikal(new Artikal { Sifra = "321", Naziv = "Kafa", JM = "kom", Cijena = 2.5, Stopa = VrstePoreskihStopa.E_Opca_poreska_stopa_PDV });
            _printer.UpisiArtikal(new Artikal { Sifra = "322", Naziv = "Kolac", JM = "kom", Cijena = 4, Stopa = VrstePoreskihStopa.E_Opca_poreska_stopa_PDV });
            var racun = NewReceipt(false);

            Enter(racun, "txtSifra", "321");
            Assert.Equal("Kafa", Field<TextBox>(racun, "txtNaziv").Text);
            Field<TextBox>(racun, "txtRabat").Text = "0";
            Enter(racun, "txtKolicina", "2");
            // The lines are Kafa at 2.5×2 = 5 and Kolac at 4×3 = 12 less 50% rabat = 6, which
            // gives the 11 asserted below.
            Sell(racun, "322", "3", "50");
            Enter(racun, "txtSifra", "322");
            // A price of "4 KM" is expected to be refused with one dialog and not added, leaving
            // two lines.
            Field<TextBox>(racun, "txtCijena").Text = "4 KM";
            Enter(racun, "txtKolicina", "1");
            Assert.Single(_messages);

            Assert.Equal("11", Field<Label>(racun, "lblIznos").Text);
            Assert.Equal(2, Field<BindingSource>(racun, "_bind").Count);

            // No klijenti.dat exists in this test's folder, so the lookup reports the file;
            // clearing the box lets the receipt print without a customer.
            Enter(racun, "txtKupacIBK", "4200000000001");
            Assert.Contains("klijenti.dat", _messages.Last());
            Field<TextBox>(racun, "txtKupacIBK").Text = "";

            Click(racun, "btnStampajRacun");

            Assert.Equal("Komanda uspješno izvršena", _messages.Last());
            Assert.Contains("StampatiFiskalniRacun -> OK", _server.Output);
            Assert.Contains("UkupanIznos=11.00", _server.Output);
        }

        [Fact]
        public void RefundReceiptTakesCustomerFromFileAndRefusesShortIbk()
        {
            SaveClient();
            _printer.UpisiArtikal(new Artikal { Sifra = "331", Naziv = "Sat", JM = "kom", Cijena = 40, Stopa = VrstePoreskihStopa.E_Opca_poreska_stopa_PDV });
            var racun = NewReceipt(true);
            Sell(racun, "331", "1", "0");

            Enter(racun, "txtKupacIBK", "4200000000001");
            Assert.Equal("Firma d.o.o.", Field<TextBox>(racun, "txtKupac").Text);
            Assert.Equal("71000", Field<TextBox>(racun, "txtKupacPostanskiBroj").Text);

            // "42000" has 5 characters where 13 are required, so printing is refused with that
            // message.
            Field<TextBox>(racun, "txtKupacIBK").Text = "42000";
            Click(racun, "btnStampajRacun");
            Assert.Equal("IBK mora biti 13 znakova!: 526", _messages.Last());

            Field<TextBox>(racun, "txtKupacIBK").Text = "4200000000001";
            Click(racun, "btnStampajRacun");
            Assert.Equal("Komanda uspješno izvršena", _messages.Last());
            Assert.Contains("StampatiReklamiraniRacun -> OK", _server.Output);
            Assert.Contains("UkupanIznos=40.00", _server.Output);
        }

        [Fact]
        public void DuplicateIsPrintedAndReceiptCancelled()
        {
            var racun = NewReceipt(false);
            Field<TextBox>(racun, "txtBrojDuplikata").Text = "99999";
            Click(racun, "btnDuplicate");
            Assert.Equal("Greska", _messages.Last());

            // Selling code 1 leaves a receipt open in the window for btnPrekiniRacun to cancel.
            Sell(racun, "1", "1", "0");
            // A receipt printed directly through the driver supplies a real number, its first
            // answer, for the duplicate.
            var odgovor = _printer.StampatiFiskalniRacun(new Racun { StavkeRacuna = { new RacunStavka { artikal = new Artikal { Sifra = "1", Cijena = 1 }, Kolicina = 1 } } });
            Field<TextBox>(racun, "txtBrojDuplikata").Text = odgovor.Odgovori[0].Vrijednost.ToString();
            Click(racun, "btnDuplicate");
            Assert.Equal("Komanda uspješno izvršena", _messages.Last());

            Click(racun, "btnPrekiniRacun");
            Assert.Equal("Komanda uspješno izvršena", _messages.Last());
            // EndsWith shows that the cancel was the last command the server logged.
            Assert.EndsWith("PrekiniRacun -> OK" + Environment.NewLine, _server.Output);
        }
    }
}
