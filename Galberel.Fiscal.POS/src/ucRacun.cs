/*
 * A Windows Forms control for building and printing a receipt through IGalberelFiskalniPrinter.
 * The constructor connects the printer and binds a list of RacunStavkaPlain rows to the grid.
 * Enter in the Sifra box fetches an article, and Enter in the quantity, price or discount box
 * turns the entry fields into a row, updates the total and, in StavkaPoStavka mode, sends the row
 * to the printer at once. New must be pressed first, since the entry panels stay disabled until
 * then. The print button adds the customer and payments and either prints a full Racun or finishes
 * the item-by-item receipt, and on success the rows are cleared and the panels lock again.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Galberel.Fiscal.Driver;
using Galberel.Fiscal.Driver.Interfaces;

#endregion

namespace Galberel.Fiscal.POS
{
    /// <summary>
    /// Implements IGalberelControl: CanClose always allows closing, and Close disposes the control.
    /// </summary>
    public class ucRacun : UserControl, IGalberelControl
    {
        /// <summary>
        /// Created once in the constructor and used by every handler; all receipt, article,
        /// customer and display commands go through this one instance.
        /// </summary>
        private readonly IGalberelFiskalniPrinter _printer;
        /// <summary>
        /// Sum of Iznos over all rows, rebuilt by RecalculateValues and reset to 0 after a
        /// successful print.
        /// </summary>
        private double _iznos;
        /// <summary>
        /// Rows of the current receipt; _bind wraps this same list, so rows added through _bind
        /// land here, and this is what RecalculateValues sums and the print button copies.
        /// </summary>
        private List<RacunStavkaPlain> _datasource;
        /// <summary>
        /// Sits between _datasource and dgMain so that adding or clearing rows refreshes the grid.
        /// </summary>
        private BindingSource _bind;

        private IContainer components = null;

        private GroupBox grp1;
        private RadioButton rbFiskalni;
        private TextBox txtReklamiraniRacun;
        private RadioButton rbReklamirani;
        private Label label1;
        private GroupBox grpKupac;
        private Label label2;
        private TextBox txtKupacIBK;
        private Label label3;
        private TextBox txtKupac;
        private Label label6;
        private TextBox txtKupacPostanskiBroj;
        private Label label4;
        private TextBox txtKupacAdresa;
        private Panel pTop;
        private Panel pBottom;
        private DataGridView dgMain;
        private Label label10;
        private TextBox txtKolicina;
        private Label label9;
        private TextBox txtStopa;
        private Label label8;
        private TextBox txtJM;
        private Label label7;
        private TextBox txtNaziv;
        private Label label5;
        private TextBox txtSifra;
        private Label label11;
        private TextBox txtRabat;
        private Button btnResetZahtjeva;
        private Button btnPrekiniRacun;
        private Button btnStampajRacun;
        private Label label13;
        private TextBox txtCijena;
        private CheckBox chkKartica;
        private CheckBox chkCek;
        private CheckBox chkVirman;
        private CheckBox chkGotovina;
        private TextBox txtGotovina;
        private TextBox txtKartica;
        private TextBox txtCek;
        private TextBox txtVirman;
        private Label lblIznos;
        private Button btnNew;
        private Button btnDuplicate;
        private Button btnStorno;
        private TextBox txtBrojDuplikata;
        private Label lblBrojDuplikata;
        private Label label12;
        private TextBox txtKupacMjesto;

        public ucRacun()
        {
            InitializeComponent();
            _printer = new GalberelFiskalniPrinter();
            // A failed connection only shows a message; the control is still built and later
            // printer calls go to the same instance.
            var odg = _printer.Inicijalizacija2("localhost", 8085, 1, "0");
            if (odg.VrstaOdgovora != VrsteOdgovora.OK)
            {
                MessageBox.Show(
                    "Neuspješna konekcija na uređaj ! Molimo provjerite kabl i status Galberel.Fiscal.Server-a !", "GREŠKA",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }


            // The list is set on the BindingSource before the grid is bound, so
            // AutoGenerateColumns builds the columns from the RacunStavkaPlain properties.
            _datasource = new List<RacunStavkaPlain>();
            _bind = new BindingSource();
            _bind.DataSource = _datasource;
            dgMain.AutoGenerateColumns = true;
            dgMain.DataSource = _bind;
            txtSifra.KeyPress += Sell_KeyPress;
            // Quantity, price and discount share one handler, so Enter in any of the three adds
            // the row.
            txtKolicina.KeyPress += txtKolicina_KeyPress;
            txtCijena.KeyPress += txtKolicina_KeyPress;
            txtRabat.KeyPress += txtKolicina_KeyPress;
            txtKupacIBK.KeyPress += txtKupacIBK_KeyPress;

            // The entry panels start disabled with only New enabled, so a receipt must be started
            // before rows can be entered.
            StateofControls(false);

            // In batch mode rows live only in the grid until printing, so deleting a grid row
            // removes it from the bound list and from the printed receipt; in StavkaPoStavka mode
            // deletion stays off.
            if (!StavkaPoStavka)
            {
                dgMain.AllowUserToDeleteRows = true;
            }
        }

        /// <summary>
        /// Enter looks the IBK up in klijenti.dat, opened relative to the working directory, and
        /// fills the customer fields from the first Kupac whose IDbroj equals the text exactly. A
        /// missing or unreadable file shows its exception message and changes nothing; with no
        /// match the fields keep what they held.
        /// </summary>
        private void txtKupacIBK_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char) Keys.Enter)
            {
                var Formater = new BinaryFormatter();
                KupciLista Lista = null;
                FileStream Reader = null;
                try
                {
                    Reader = new FileStream("klijenti.dat", FileMode.Open);
                    Reader.Seek(0, SeekOrigin.Begin);
                    Lista = (KupciLista) Formater.Deserialize(Reader);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "GREŠKA", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                finally
                {
                    // Closing in finally releases the file even when deserialization throws.
                    if (Reader != null)
                        Reader.Close();
                }
                if (Lista != null)
                {
                    foreach (Kupac kupac in Lista.Kupci)
                    {
                        if (kupac.IDbroj == txtKupacIBK.Text)
                        {
                            txtKupac.Text = kupac.Naziv;
                            txtKupacAdresa.Text = kupac.Adresa;
                            txtKupacPostanskiBroj.Text = kupac.PostanskiBroj;
                            txtKupacMjesto.Text = kupac.Grad;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On Enter, builds a row only when every entry box except JM is filled; if any is empty,
        /// Enter does nothing. Numbers are parsed with the current culture, and only
        /// FormatException is caught, which shows the message and keeps the typed values.
        /// </summary>
        private void txtKolicina_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char) Keys.Enter)
            {
                if (txtSifra.Text != ""
                    && txtNaziv.Text != ""
                    && txtCijena.Text != ""
                    && txtKolicina.Text != ""
                    && txtStopa.Text != ""
                    && txtRabat.Text != ""
                    )
                {
                    // stavka is a field, so the last added row stays reachable after this handler
                    // returns.
                    stavka = new RacunStavkaPlain();

                    stavka.Sifra = txtSifra.Text;
                    stavka.Naziv = txtNaziv.Text;
                    stavka.JM = txtJM.Text;
                    try
                    {
                        stavka.Cijena = Convert.ToDouble(txtCijena.Text);
                        stavka.Kolicina = Convert.ToDouble(txtKolicina.Text);
                        stavka.Rabat = Convert.ToDouble(txtRabat.Text);
                        // txtStopa holds one character, and the parsed number is cast straight to
                        // VrstePoreskihStopa.
                        stavka.Stopa = (VrstePoreskihStopa) Convert.ToInt16(txtStopa.Text);
                    }
                    catch (FormatException ex)
                    {
                        MessageBox.Show(ex.Message, "GREŠKA", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        return;
                    }
                    // Rabat is a percent: Cijena 10, Kolicina 3 and Rabat 10 give 10*3*0.9 = 27,
                    // rounded to two decimals.
                    stavka.Iznos = Math.Round(stavka.Cijena*stavka.Kolicina*(1 - stavka.Rabat/100), 2);

                    // Shows the name and a quantity-by-price line padded to 20 characters; for
                    // example "2X" and "5,50" get 14 spaces between them.
                    _printer.UpisiNaDisplej2(txtNaziv.Text,
                                             AlignStringsLCD(20, txtKolicina.Text + "X", txtCijena.Text));

                    // Adding through _bind appends to _datasource, so the total computed next
                    // already includes this row.
                    _bind.Add(stavka);
                    RecalculateValues();
                    lblIznos.Text = _iznos.ToString();
                    dgMain.ClearSelection();
                    // With AllowUserToAddRows off there is no placeholder row, so the last grid
                    // row is the one just added.
                    dgMain.Rows[dgMain.RowCount - 1].Selected = true;

                    // Clears the boxes and returns focus to Sifra before the printer call below,
                    // so the row stays in the grid whatever that call returns.
                    BrisiTextove();

                    // In StavkaPoStavka mode the row is converted and sent to the printer as soon
                    // as it is added.
                    if (StavkaPoStavka)
                    {
                        var rs = stavka.Convert();
                        _printer.DodajStavkuRacunaIPrintaj(rs);
                    }
                }
            }
        }

        /// <summary>
        /// Pads between two strings so the pair fills sirina characters. When they already reach or
        /// pass sirina, no space is added and the result is just their concatenation, longer than
        /// sirina if they overflow.
        /// </summary>
        public static string AlignStringsLCD(int sirina, string lijevi, string desni)
        {
            int razmak = sirina - (lijevi.Length + desni.Length);
            if (razmak <= 0)
            {
                razmak = 0;
            }
            var raz = new string(' ', razmak);
            return lijevi + raz + desni;
        }

        private void DodajRacunStavka()
        {
            var rs = stavka.Convert();
            _printer.DodajStavkuRacunaIPrintaj(rs);
        }

        /// <summary>
        /// Quantity resets to 1 rather than to empty, so the next article starts with a quantity
        /// already set.
        /// </summary>
        private void BrisiTextove()
        {
            txtSifra.Text = "";
            txtNaziv.Text = "";
            txtJM.Text = "";
            txtStopa.Text = "";
            txtCijena.Text = "";
            txtRabat.Text = "";
            txtKolicina.Text = "1";
            txtSifra.Focus();
        }


        /// <summary>
        /// True only for a non-empty string of the digits 0-9: the pattern matches any other
        /// character, so "12a" and "" both fail.
        /// </summary>
        private bool IsTextValidated(string strTextEntry)
        {
            var objAlphaPattern = new Regex("[^0-9]");
            return (!objAlphaPattern.IsMatch(strTextEntry) && strTextEntry != "");
        }


        /// <summary>
        /// Enter in Sifra, when it holds only digits, asks the printer for the article with that
        /// number. It fills name, JM, Stopa (as its number) and price, sets quantity to 1 and
        /// discount to 0, and moves focus to quantity, where a second Enter adds the row. A null
        /// article leaves the boxes as they are.
        /// </summary>
        private void Sell_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char) Keys.Enter)
            {
                var tbox = (TextBox) sender;
                if (IsTextValidated(tbox.Text))
                {
                    Artikal a = _printer.CitajArtikal(Convert.ToDouble(tbox.Text));
                    if (a != null)
                    {
                        txtNaziv.Text = a.Naziv;
                        txtJM.Text = a.JM;
                        txtStopa.Text = Convert.ToInt16(a.Stopa).ToString();
                        txtCijena.Text = a.Cijena.ToString();
                        txtKolicina.Text = "1";
                        txtRabat.Text = "0";
                        txtKolicina.Focus();
                    }
                }
            }
        }

        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Disposes the control and reports that it closed.
        /// </summary>
        public bool Close()
        {
            Dispose();
            return true;
        }

        /// <summary>
        /// On failure the first Odgovori entry is shown, so this path expects the printer to return
        /// at least one.
        /// </summary>
        private void btnResetZahtjeva_Click(object sender, EventArgs e)
        {
            KasaOdgovor odg = _printer.ResetZahtjevaNaServeru();
            if (odg.VrstaOdgovora == VrsteOdgovora.OK)
            {
                MessageBox.Show("Komanda uspješno izvršena", "Info", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(odg.Odgovori[0].Naziv, odg.Odgovori[0].Vrijednost.ToString(), MessageBoxButtons.OK,
                                MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Same as the reset button, except that a failure with no Odgovori entries shows nothing.
        /// </summary>
        private void btnPrekiniRacun_Click(object sender, EventArgs e)
        {
            KasaOdgovor odg = _printer.PrekiniRacun();
            if (odg.VrstaOdgovora == VrsteOdgovora.OK)
            {
                MessageBox.Show("Komanda uspješno izvršena", "Info", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
            }
            else
            {
                if (odg.Odgovori.Count > 0)
                {
                    MessageBox.Show(odg.Odgovori[0].Naziv, odg.Odgovori[0].Vrijednost.ToString(), MessageBoxButtons.OK,
                                    MessageBoxIcon.Stop);
                }
            }
        }

        /// <summary>
        /// Builds the Racun, checks the customer, adds payments and then prints. Each stage runs
        /// only while odgovor is OK, and the final odgovor is always shown.
        /// </summary>
        private void btnStampajRacun_Click(object sender, EventArgs e)
        {
            var odgovor = new KasaOdgovor();

            var r = new Racun();
            r.Napomena = "";

            // In batch mode every grid row is copied into a RacunStavka; Iznos is not copied, only
            // the article fields, quantity and discount. In StavkaPoStavka mode the rows were
            // already sent, so r gets none.
            if (!StavkaPoStavka)
            {
                r.BrojRacuna = "233";
                for (int i = 0; i < _datasource.Count; i++)
                {
                    var rs = new RacunStavka();
                    rs.artikal = new Artikal();
                    rs.artikal.Sifra = _datasource[i].Sifra;
                    rs.artikal.Naziv = _datasource[i].Naziv;
                    rs.artikal.JM = _datasource[i].JM;
                    rs.artikal.Stopa = _datasource[i].Stopa;
                    rs.artikal.Cijena = _datasource[i].Cijena;
                    rs.Kolicina = _datasource[i].Kolicina;
                    rs.Rabat = _datasource[i].Rabat;
                    r.DodajStavkuRacuna(rs);
                }
            }

            // Customer data is used only when an IBK is typed. Both checks run, so a short IBK
            // together with empty fields adds two messages to odgovor.
            if (!String.IsNullOrEmpty(txtKupacIBK.Text))
            {
                // MaxLength on the IBK box is 13, so this test rejects only shorter values.
                if (txtKupacIBK.TextLength != 13)
                {
                    odgovor.VrstaOdgovora = VrsteOdgovora.Greska;
                    odgovor.DodajOdgovor("IBK mora biti 13 znakova!", 526);
                }

                if (String.IsNullOrEmpty(txtKupac.Text)
                    || String.IsNullOrEmpty(txtKupacAdresa.Text)
                    || String.IsNullOrEmpty(txtKupacPostanskiBroj.Text)
                    || String.IsNullOrEmpty(txtKupacMjesto.Text))
                {
                    odgovor.VrstaOdgovora = VrsteOdgovora.Greska;
                    odgovor.DodajOdgovor("Molim popunite sva polja za kupca!", 526);
                }

                if (odgovor.VrstaOdgovora == VrsteOdgovora.OK)
                {
                    var k = new Kupac();
                    k.IDbroj = txtKupacIBK.Text;
                    k.Naziv = txtKupac.Text;
                    k.Adresa = txtKupacAdresa.Text;
                    k.PostanskiBroj = txtKupacPostanskiBroj.Text;
                    k.Grad = txtKupacMjesto.Text;
                    r.Kupac = k;

                    // The printer's answer replaces odgovor, so a rejected customer stops the
                    // print.
                    odgovor = _printer.DodajKupca(k.IDbroj, k.Naziv, k.Adresa, k.PostanskiBroj, k.Grad);
                }
            }

            if (odgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                // Only checked payment boxes are parsed. A bad amount shows the error and returns
                // before anything is printed, leaving the rows in place.
                try
                {
                    if (chkGotovina.Checked)
                    {
                        r.DodajVrstuPlacanja(VrstePlacanja.Gotovina, Convert.ToDouble(txtGotovina.Text));
                    }
                    if (chkVirman.Checked)
                    {
                        r.DodajVrstuPlacanja(VrstePlacanja.Virman, Convert.ToDouble(txtVirman.Text));
                    }
                    if (chkCek.Checked)
                    {
                        r.DodajVrstuPlacanja(VrstePlacanja.Cek, Convert.ToDouble(txtCek.Text));
                    }
                    if (chkKartica.Checked)
                    {
                        r.DodajVrstuPlacanja(VrstePlacanja.KreditnomKarticom, Convert.ToDouble(txtKartica.Text));
                    }
                }
                catch (FormatException ex)
                {
                    MessageBox.Show(ex.Message, "GREŠKA", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }

                // In StavkaPoStavka mode the payments collected in r are not sent. One printer
                // payment call with amount 0 is made instead: Cek for a fiscal receipt and
                // Gotovina for a reklamirani one.
                if (rbFiskalni.Checked)
                {
                    if (StavkaPoStavka)
                    {
                        odgovor = _printer.DodajVrstuPlacanja(VrstePlacanja.Cek, 0);
                    }
                    else
                    {
                        odgovor = _printer.StampatiFiskalniRacun(r);
                    }
                }
                else
                {
                    if (StavkaPoStavka)
                    {
                        odgovor = _printer.DodajVrstuPlacanja(VrstePlacanja.Gotovina, 0);
                    }
                    else
                    {
                        // The reklamirani receipt takes its number from txtReklamiraniRacun,
                        // replacing the value set above.
                        r.BrojRacuna = txtReklamiraniRacun.Text;
                        odgovor = _printer.StampatiReklamiraniRacun(r);
                    }
                }
            }

            // Only a successful print clears the rows, zeroes the total and locks the entry
            // panels, so New must be pressed again.
            if (odgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                _bind.Clear();
                _iznos = 0;
                StateofControls(false);
            }
            CommonFunctions.MessageBoxFromOdgovor(odgovor);
        }

        /// <summary>
        /// Wired only to rbFiskalni, but the two radio buttons share a group, so selecting either
        /// one changes rbFiskalni and fires this.
        /// </summary>
        private void rbFiskalni_CheckedChanged(object sender, EventArgs e)
        {
            txtReklamiraniRacun.Enabled = rbReklamirani.Checked;
        }

        /// <summary>
        /// In StavkaPoStavka mode this first opens the receipt on the printer. A fiscal receipt
        /// gets a random number from 0 to 999998; a reklamirani one gets its number parsed from
        /// txtReklamiraniRacun, which must hold a number. Either way the entry panels are then
        /// enabled.
        /// </summary>
        private void btnNew_Click(object sender, EventArgs e)
        {
            if (StavkaPoStavka)
            {
                if (rbFiskalni.Checked)
                {
                    _printer.ZapocniNoviRacun(new Random().Next(999999));
                }
                else
                {
                    _printer.ZapocniNoviReklamiraniRacun(Convert.ToDouble(txtReklamiraniRacun.Text));
                }
            }
            StateofControls(true);
        }

        /// <summary>
        /// true unlocks the customer, entry and payment areas and disables New; false does the
        /// reverse, so New and the entry fields are never enabled together.
        /// </summary>
        private void StateofControls(bool state)
        {
            grpKupac.Enabled = state;
            pTop.Enabled = state;
            pBottom.Enabled = state;
            btnNew.Enabled = !state;
        }

        /// <summary>
        /// Prints a duplicate of the receipt numbered in txtBrojDuplikata, of the type chosen by
        /// the radio buttons. The box must hold a number, and a failure shows the first Odgovori
        /// entry.
        /// </summary>
        private void btnDuplicate_Click(object sender, EventArgs e)
        {
            if (rbReklamirani.Checked)
            {
                KasaOdgovor odg = _printer.StampatiDuplikatReklamiranogRacuna(Convert.ToDouble(txtBrojDuplikata.Text));
                if (odg.VrstaOdgovora == VrsteOdgovora.OK)
                {
                    MessageBox.Show("Komanda uspješno izvršena", "Info", MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(odg.Odgovori[0].Naziv, odg.Odgovori[0].Vrijednost.ToString(), MessageBoxButtons.OK,
                                    MessageBoxIcon.Stop);
                }
            }
            else
            {
                if (rbFiskalni.Checked)
                {
                    KasaOdgovor odg = _printer.StampatiDuplikatFiskalnogRacuna(Convert.ToDouble(txtBrojDuplikata.Text));
                    if (odg.VrstaOdgovora == VrsteOdgovora.OK)
                    {
                        MessageBox.Show("Komanda uspješno izvršena", "Info", MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(odg.Odgovori[0].Naziv, odg.Odgovori[0].Vrijednost.ToString(),
                                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
            }
        }

        /// <summary>
        /// Checking a payment box fills its amount with 0,00 and unchecking it empties it; the
        /// other three handlers do the same for their boxes.
        /// </summary>
        private void chkGotovina_CheckedChanged(object sender, EventArgs e)
        {
            if (chkGotovina.Checked)
            {
                txtGotovina.Text = "0,00";
            }
            else
            {
                txtGotovina.Text = "";
            }
        }

        private void chkVirman_CheckedChanged(object sender, EventArgs e)
        {
            if (chkVirman.Checked)
            {
                txtVirman.Text = "0,00";
            }
            else
            {
                txtVirman.Text = "";
            }
        }

        private void chkCek_CheckedChanged(object sender, EventArgs e)
        {
            if (chkCek.Checked)
            {
                txtCek.Text = "0,00";
            }
            else
            {
                txtCek.Text = "";
            }
        }

        private void chkKartica_CheckedChanged(object sender, EventArgs e)
        {
            if (chkKartica.Checked)
            {
                txtKartica.Text = "0,00";
            }
            else
            {
                txtKartica.Text = "";
            }
        }

        /// <summary>
        /// Sums Iznos over every row starting from zero, rather than adding only the newest row.
        /// </summary>
        private void RecalculateValues()
        {
            _iznos = 0;
            foreach (RacunStavkaPlain stavkaPlain in _datasource)
            {
                _iznos += stavkaPlain.Iznos;
            }
        }

        /// <summary>
        /// Disposes the designer components before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls. Docked controls are laid out from the last one added,
        /// so grp1, grpKupac and pTop stack at the top, pBottom sits at the bottom and dgMain fills
        /// the rest. The IBK box's MaxLength of 13 matches the length check at print, and Stopa is
        /// limited to one character. rbFiskalni and chkGotovina start checked, txtReklamiraniRacun
        /// starts disabled, and lblIznos starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.grp1 = new GroupBox();
            this.lblBrojDuplikata = new Label();
            this.txtBrojDuplikata = new TextBox();
            this.btnDuplicate = new Button();
            this.btnNew = new Button();
            this.btnPrekiniRacun = new Button();
            this.btnResetZahtjeva = new Button();
            this.label1 = new Label();
            this.rbReklamirani = new RadioButton();
            this.rbFiskalni = new RadioButton();
            this.txtReklamiraniRacun = new TextBox();
            this.grpKupac = new GroupBox();
            this.label12 = new Label();
            this.label6 = new Label();
            this.txtKupacPostanskiBroj = new TextBox();
            this.label4 = new Label();
            this.txtKupacAdresa = new TextBox();
            this.label3 = new Label();
            this.txtKupac = new TextBox();
            this.label2 = new Label();
            this.txtKupacIBK = new TextBox();
            this.pTop = new Panel();
            this.btnStorno = new Button();
            this.label13 = new Label();
            this.txtCijena = new TextBox();
            this.label11 = new Label();
            this.txtRabat = new TextBox();
            this.label10 = new Label();
            this.txtKolicina = new TextBox();
            this.label9 = new Label();
            this.txtStopa = new TextBox();
            this.label8 = new Label();
            this.txtJM = new TextBox();
            this.label7 = new Label();
            this.txtNaziv = new TextBox();
            this.label5 = new Label();
            this.txtSifra = new TextBox();
            this.pBottom = new Panel();
            this.lblIznos = new Label();
            this.txtKartica = new TextBox();
            this.txtCek = new TextBox();
            this.txtVirman = new TextBox();
            this.txtGotovina = new TextBox();
            this.chkKartica = new CheckBox();
            this.chkCek = new CheckBox();
            this.chkVirman = new CheckBox();
            this.chkGotovina = new CheckBox();
            this.btnStampajRacun = new Button();
            this.dgMain = new DataGridView();
            this.txtKupacMjesto = new TextBox();
            this.grp1.SuspendLayout();
            this.grpKupac.SuspendLayout();
            this.pTop.SuspendLayout();
            this.pBottom.SuspendLayout();
            ((ISupportInitialize) (this.dgMain)).BeginInit();
            this.SuspendLayout();
            // 
            // grp1
            // 
            this.grp1.Controls.Add(this.lblBrojDuplikata);
            this.grp1.Controls.Add(this.txtBrojDuplikata);
            this.grp1.Controls.Add(this.btnDuplicate);
            this.grp1.Controls.Add(this.btnNew);
            this.grp1.Controls.Add(this.btnPrekiniRacun);
            this.grp1.Controls.Add(this.btnResetZahtjeva);
            this.grp1.Controls.Add(this.label1);
            this.grp1.Controls.Add(this.rbReklamirani);
            this.grp1.Controls.Add(this.rbFiskalni);
            this.grp1.Controls.Add(this.txtReklamiraniRacun);
            this.grp1.Dock = DockStyle.Top;
            this.grp1.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (238)));
            this.grp1.Location = new Point(0, 0);
            this.grp1.Name = "grp1";
            this.grp1.Size = new Size(1019, 72);
            this.grp1.TabIndex = 5;
            this.grp1.TabStop = false;
            this.grp1.Text = "Izaberite opciju računa:";
            // 
            // lblBrojDuplikata
            // 
            this.lblBrojDuplikata.AutoSize = true;
            this.lblBrojDuplikata.Location = new Point(390, 21);
            this.lblBrojDuplikata.Name = "lblBrojDuplikata";
            this.lblBrojDuplikata.Size = new Size(133, 14);
            this.lblBrojDuplikata.TabIndex = 23;
            this.lblBrojDuplikata.Text = "Broj računa za duplikat:";
            // 
            // txtBrojDuplikata
            // 
            this.txtBrojDuplikata.Location = new Point(393, 40);
            this.txtBrojDuplikata.Name = "txtBrojDuplikata";
            this.txtBrojDuplikata.Size = new Size(100, 22);
            this.txtBrojDuplikata.TabIndex = 22;
            // 
            // btnDuplicate
            // 
            this.btnDuplicate.Location = new Point(888, 21);
            this.btnDuplicate.Name = "btnDuplicate";
            this.btnDuplicate.Size = new Size(112, 39);
            this.btnDuplicate.TabIndex = 21;
            this.btnDuplicate.Text = "Štampa duplikata";
            this.btnDuplicate.UseVisualStyleBackColor = true;
            this.btnDuplicate.Click += new EventHandler(this.btnDuplicate_Click);
            // 
            // btnNew
            // 
            this.btnNew.Location = new Point(582, 21);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new Size(96, 39);
            this.btnNew.TabIndex = 11;
            this.btnNew.Text = "Novi račun";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new EventHandler(this.btnNew_Click);
            // 
            // btnPrekiniRacun
            // 
            this.btnPrekiniRacun.Location = new Point(786, 21);
            this.btnPrekiniRacun.Name = "btnPrekiniRacun";
            this.btnPrekiniRacun.Size = new Size(96, 39);
            this.btnPrekiniRacun.TabIndex = 10;
            this.btnPrekiniRacun.Text = "Prekini račun";
            this.btnPrekiniRacun.UseVisualStyleBackColor = true;
            this.btnPrekiniRacun.Click += new EventHandler(this.btnPrekiniRacun_Click);
            // 
            // btnResetZahtjeva
            // 
            this.btnResetZahtjeva.Location = new Point(684, 21);
            this.btnResetZahtjeva.Name = "btnResetZahtjeva";
            this.btnResetZahtjeva.Size = new Size(96, 39);
            this.btnResetZahtjeva.TabIndex = 9;
            this.btnResetZahtjeva.Text = "Deblokada softvera";
            this.btnResetZahtjeva.UseVisualStyleBackColor = true;
            this.btnResetZahtjeva.Click += new EventHandler(this.btnResetZahtjeva_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(257, 21);
            this.label1.Name = "label1";
            this.label1.Size = new Size(113, 14);
            this.label1.TabIndex = 8;
            this.label1.Text = "BF koji se reklamira:";
            // 
            // rbReklamirani
            // 
            this.rbReklamirani.AutoSize = true;
            this.rbReklamirani.Location = new Point(136, 33);
            this.rbReklamirani.Name = "rbReklamirani";
            this.rbReklamirani.Size = new Size(118, 18);
            this.rbReklamirani.TabIndex = 7;
            this.rbReklamirani.Text = "Reklamirani račun";
            this.rbReklamirani.UseVisualStyleBackColor = true;
            // 
            // rbFiskalni
            // 
            this.rbFiskalni.AutoSize = true;
            this.rbFiskalni.Checked = true;
            this.rbFiskalni.Location = new Point(35, 33);
            this.rbFiskalni.Name = "rbFiskalni";
            this.rbFiskalni.Size = new Size(95, 18);
            this.rbFiskalni.TabIndex = 6;
            this.rbFiskalni.TabStop = true;
            this.rbFiskalni.Text = "Fiskalni račun";
            this.rbFiskalni.UseVisualStyleBackColor = true;
            this.rbFiskalni.CheckedChanged += new EventHandler(this.rbFiskalni_CheckedChanged);
            // 
            // txtReklamiraniRacun
            // 
            this.txtReklamiraniRacun.Enabled = false;
            this.txtReklamiraniRacun.Location = new Point(260, 40);
            this.txtReklamiraniRacun.Name = "txtReklamiraniRacun";
            this.txtReklamiraniRacun.Size = new Size(110, 22);
            this.txtReklamiraniRacun.TabIndex = 0;
            // 
            // grpKupac
            // 
            this.grpKupac.Controls.Add(this.txtKupacMjesto);
            this.grpKupac.Controls.Add(this.label12);
            this.grpKupac.Controls.Add(this.label6);
            this.grpKupac.Controls.Add(this.txtKupacPostanskiBroj);
            this.grpKupac.Controls.Add(this.label4);
            this.grpKupac.Controls.Add(this.txtKupacAdresa);
            this.grpKupac.Controls.Add(this.label3);
            this.grpKupac.Controls.Add(this.txtKupac);
            this.grpKupac.Controls.Add(this.label2);
            this.grpKupac.Controls.Add(this.txtKupacIBK);
            this.grpKupac.Dock = DockStyle.Top;
            this.grpKupac.Location = new Point(0, 72);
            this.grpKupac.Name = "grpKupac";
            this.grpKupac.Size = new Size(1019, 191);
            this.grpKupac.TabIndex = 6;
            this.grpKupac.TabStop = false;
            this.grpKupac.Text = "Klijent:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new Point(7, 158);
            this.label12.Name = "label12";
            this.label12.Size = new Size(47, 14);
            this.label12.TabIndex = 19;
            this.label12.Text = "Mjesto:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(7, 127);
            this.label6.Name = "label6";
            this.label6.Size = new Size(86, 14);
            this.label6.TabIndex = 18;
            this.label6.Text = "Poštanski broj:";
            // 
            // txtKupacPostanskiBroj
            // 
            this.txtKupacPostanskiBroj.Location = new Point(194, 124);
            this.txtKupacPostanskiBroj.MaxLength = 6;
            this.txtKupacPostanskiBroj.Name = "txtKupacPostanskiBroj";
            this.txtKupacPostanskiBroj.Size = new Size(341, 22);
            this.txtKupacPostanskiBroj.TabIndex = 4;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(7, 99);
            this.label4.Name = "label4";
            this.label4.Size = new Size(48, 14);
            this.label4.TabIndex = 14;
            this.label4.Text = "Adresa:";
            // 
            // txtKupacAdresa
            // 
            this.txtKupacAdresa.Location = new Point(194, 96);
            this.txtKupacAdresa.MaxLength = 44;
            this.txtKupacAdresa.Name = "txtKupacAdresa";
            this.txtKupacAdresa.Size = new Size(342, 22);
            this.txtKupacAdresa.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(7, 71);
            this.label3.Name = "label3";
            this.label3.Size = new Size(80, 14);
            this.label3.TabIndex = 12;
            this.label3.Text = "Naziv klijenta:";
            // 
            // txtKupac
            // 
            this.txtKupac.Location = new Point(194, 68);
            this.txtKupac.MaxLength = 44;
            this.txtKupac.Name = "txtKupac";
            this.txtKupac.Size = new Size(341, 22);
            this.txtKupac.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(7, 32);
            this.label2.Name = "label2";
            this.label2.Size = new Size(180, 14);
            this.label2.TabIndex = 10;
            this.label2.Text = "IBK (Identifikacioni broj klijenta)";
            // 
            // txtKupacIBK
            // 
            this.txtKupacIBK.Location = new Point(194, 32);
            this.txtKupacIBK.MaxLength = 13;
            this.txtKupacIBK.Name = "txtKupacIBK";
            this.txtKupacIBK.Size = new Size(165, 22);
            this.txtKupacIBK.TabIndex = 1;
            // 
            // pTop
            // 
            this.pTop.BackColor = Color.FromArgb(((int) (((byte) (178)))), ((int) (((byte) (193)))),
                                                 ((int) (((byte) (140)))));
            this.pTop.Controls.Add(this.btnStorno);
            this.pTop.Controls.Add(this.label13);
            this.pTop.Controls.Add(this.txtCijena);
            this.pTop.Controls.Add(this.label11);
            this.pTop.Controls.Add(this.txtRabat);
            this.pTop.Controls.Add(this.label10);
            this.pTop.Controls.Add(this.txtKolicina);
            this.pTop.Controls.Add(this.label9);
            this.pTop.Controls.Add(this.txtStopa);
            this.pTop.Controls.Add(this.label8);
            this.pTop.Controls.Add(this.txtJM);
            this.pTop.Controls.Add(this.label7);
            this.pTop.Controls.Add(this.txtNaziv);
            this.pTop.Controls.Add(this.label5);
            this.pTop.Controls.Add(this.txtSifra);
            this.pTop.Dock = DockStyle.Top;
            this.pTop.Location = new Point(0, 263);
            this.pTop.Name = "pTop";
            this.pTop.Size = new Size(1019, 72);
            this.pTop.TabIndex = 7;
            // 
            // btnStorno
            // 
            this.btnStorno.Location = new Point(904, 21);
            this.btnStorno.Name = "btnStorno";
            this.btnStorno.Size = new Size(96, 39);
            this.btnStorno.TabIndex = 28;
            this.btnStorno.Text = "Novi račun";
            this.btnStorno.UseVisualStyleBackColor = true;
            this.btnStorno.Visible = false;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new Point(561, 13);
            this.label13.Name = "label13";
            this.label13.Size = new Size(43, 14);
            this.label13.TabIndex = 26;
            this.label13.Text = "Cijena:";
            // 
            // txtCijena
            // 
            this.txtCijena.Location = new Point(564, 29);
            this.txtCijena.MaxLength = 13;
            this.txtCijena.Name = "txtCijena";
            this.txtCijena.Size = new Size(85, 22);
            this.txtCijena.TabIndex = 27;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(652, 13);
            this.label11.Name = "label11";
            this.label11.Size = new Size(42, 14);
            this.label11.TabIndex = 22;
            this.label11.Text = "Rabat:";
            // 
            // txtRabat
            // 
            this.txtRabat.Location = new Point(655, 29);
            this.txtRabat.MaxLength = 13;
            this.txtRabat.Name = "txtRabat";
            this.txtRabat.Size = new Size(85, 22);
            this.txtRabat.TabIndex = 10;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(457, 12);
            this.label10.Name = "label10";
            this.label10.Size = new Size(50, 14);
            this.label10.TabIndex = 20;
            this.label10.Text = "Količina:";
            // 
            // txtKolicina
            // 
            this.txtKolicina.Location = new Point(460, 30);
            this.txtKolicina.MaxLength = 13;
            this.txtKolicina.Name = "txtKolicina";
            this.txtKolicina.Size = new Size(98, 22);
            this.txtKolicina.TabIndex = 9;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(353, 12);
            this.label9.Name = "label9";
            this.label9.Size = new Size(43, 14);
            this.label9.TabIndex = 18;
            this.label9.Text = "Stopa:";
            // 
            // txtStopa
            // 
            this.txtStopa.Location = new Point(356, 30);
            this.txtStopa.MaxLength = 1;
            this.txtStopa.Name = "txtStopa";
            this.txtStopa.Size = new Size(98, 22);
            this.txtStopa.TabIndex = 8;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(247, 13);
            this.label8.Name = "label8";
            this.label8.Size = new Size(25, 14);
            this.label8.TabIndex = 16;
            this.label8.Text = "JM:";
            // 
            // txtJM
            // 
            this.txtJM.Location = new Point(250, 30);
            this.txtJM.MaxLength = 2;
            this.txtJM.Name = "txtJM";
            this.txtJM.Size = new Size(98, 22);
            this.txtJM.TabIndex = 7;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(146, 13);
            this.label7.Name = "label7";
            this.label7.Size = new Size(38, 14);
            this.label7.TabIndex = 14;
            this.label7.Text = "Naziv:";
            // 
            // txtNaziv
            // 
            this.txtNaziv.Location = new Point(144, 30);
            this.txtNaziv.MaxLength = 32;
            this.txtNaziv.Name = "txtNaziv";
            this.txtNaziv.Size = new Size(98, 22);
            this.txtNaziv.TabIndex = 6;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(32, 12);
            this.label5.Name = "label5";
            this.label5.Size = new Size(34, 14);
            this.label5.TabIndex = 12;
            this.label5.Text = "Sifra:";
            // 
            // txtSifra
            // 
            this.txtSifra.Location = new Point(35, 30);
            this.txtSifra.MaxLength = 13;
            this.txtSifra.Name = "txtSifra";
            this.txtSifra.Size = new Size(98, 22);
            this.txtSifra.TabIndex = 5;
            // 
            // pBottom
            // 
            this.pBottom.Controls.Add(this.lblIznos);
            this.pBottom.Controls.Add(this.txtKartica);
            this.pBottom.Controls.Add(this.txtCek);
            this.pBottom.Controls.Add(this.txtVirman);
            this.pBottom.Controls.Add(this.txtGotovina);
            this.pBottom.Controls.Add(this.chkKartica);
            this.pBottom.Controls.Add(this.chkCek);
            this.pBottom.Controls.Add(this.chkVirman);
            this.pBottom.Controls.Add(this.chkGotovina);
            this.pBottom.Controls.Add(this.btnStampajRacun);
            this.pBottom.Dock = DockStyle.Bottom;
            this.pBottom.Location = new Point(0, 565);
            this.pBottom.Name = "pBottom";
            this.pBottom.Size = new Size(1019, 120);
            this.pBottom.TabIndex = 8;
            // 
            // lblIznos
            // 
            this.lblIznos.Dock = DockStyle.Right;
            this.lblIznos.Font = new Font("Tahoma", 36F, FontStyle.Bold, GraphicsUnit.Point, ((byte) (238)));
            this.lblIznos.Location = new Point(599, 0);
            this.lblIznos.Name = "lblIznos";
            this.lblIznos.Size = new Size(292, 120);
            this.lblIznos.TabIndex = 19;
            this.lblIznos.Text = "0,00";
            this.lblIznos.TextAlign = ContentAlignment.MiddleRight;
            this.lblIznos.Visible = false;
            // 
            // txtKartica
            // 
            this.txtKartica.Location = new Point(124, 84);
            this.txtKartica.MaxLength = 13;
            this.txtKartica.Name = "txtKartica";
            this.txtKartica.Size = new Size(118, 22);
            this.txtKartica.TabIndex = 18;
            // 
            // txtCek
            // 
            this.txtCek.Location = new Point(124, 60);
            this.txtCek.MaxLength = 13;
            this.txtCek.Name = "txtCek";
            this.txtCek.Size = new Size(118, 22);
            this.txtCek.TabIndex = 17;
            // 
            // txtVirman
            // 
            this.txtVirman.Location = new Point(124, 36);
            this.txtVirman.MaxLength = 13;
            this.txtVirman.Name = "txtVirman";
            this.txtVirman.Size = new Size(118, 22);
            this.txtVirman.TabIndex = 16;
            // 
            // txtGotovina
            // 
            this.txtGotovina.Location = new Point(124, 12);
            this.txtGotovina.MaxLength = 13;
            this.txtGotovina.Name = "txtGotovina";
            this.txtGotovina.Size = new Size(118, 22);
            this.txtGotovina.TabIndex = 15;
            this.txtGotovina.Text = "0,00";
            // 
            // chkKartica
            // 
            this.chkKartica.AutoSize = true;
            this.chkKartica.Location = new Point(35, 88);
            this.chkKartica.Name = "chkKartica";
            this.chkKartica.Size = new Size(62, 18);
            this.chkKartica.TabIndex = 14;
            this.chkKartica.Text = "Kartica";
            this.chkKartica.UseVisualStyleBackColor = true;
            this.chkKartica.CheckedChanged += new EventHandler(this.chkKartica_CheckedChanged);
            // 
            // chkCek
            // 
            this.chkCek.AutoSize = true;
            this.chkCek.Location = new Point(35, 64);
            this.chkCek.Name = "chkCek";
            this.chkCek.Size = new Size(46, 18);
            this.chkCek.TabIndex = 13;
            this.chkCek.Text = "Ček";
            this.chkCek.UseVisualStyleBackColor = true;
            this.chkCek.CheckedChanged += new EventHandler(this.chkCek_CheckedChanged);
            // 
            // chkVirman
            // 
            this.chkVirman.AutoSize = true;
            this.chkVirman.Location = new Point(35, 40);
            this.chkVirman.Name = "chkVirman";
            this.chkVirman.Size = new Size(63, 18);
            this.chkVirman.TabIndex = 12;
            this.chkVirman.Text = "Virman";
            this.chkVirman.UseVisualStyleBackColor = true;
            this.chkVirman.CheckedChanged += new EventHandler(this.chkVirman_CheckedChanged);
            // 
            // chkGotovina
            // 
            this.chkGotovina.AutoSize = true;
            this.chkGotovina.Checked = true;
            this.chkGotovina.CheckState = CheckState.Checked;
            this.chkGotovina.Location = new Point(35, 16);
            this.chkGotovina.Name = "chkGotovina";
            this.chkGotovina.Size = new Size(74, 18);
            this.chkGotovina.TabIndex = 11;
            this.chkGotovina.Text = "Gotovina";
            this.chkGotovina.UseVisualStyleBackColor = true;
            this.chkGotovina.CheckedChanged += new EventHandler(this.chkGotovina_CheckedChanged);
            // 
            // btnStampajRacun
            // 
            this.btnStampajRacun.Dock = DockStyle.Right;
            this.btnStampajRacun.Location = new Point(891, 0);
            this.btnStampajRacun.Name = "btnStampajRacun";
            this.btnStampajRacun.Size = new Size(128, 120);
            this.btnStampajRacun.TabIndex = 10;
            this.btnStampajRacun.Text = "Štampa računa";
            this.btnStampajRacun.UseVisualStyleBackColor = true;
            this.btnStampajRacun.Click += new EventHandler(this.btnStampajRacun_Click);
            // 
            // dgMain
            // 
            this.dgMain.AllowUserToAddRows = false;
            this.dgMain.AllowUserToDeleteRows = false;
            this.dgMain.AllowUserToResizeColumns = false;
            this.dgMain.AllowUserToResizeRows = false;
            this.dgMain.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgMain.Dock = DockStyle.Fill;
            this.dgMain.Location = new Point(0, 335);
            this.dgMain.Name = "dgMain";
            this.dgMain.Size = new Size(1019, 230);
            this.dgMain.TabIndex = 9;
            // 
            // txtKupacMjesto
            // 
            this.txtKupacMjesto.Location = new Point(194, 155);
            this.txtKupacMjesto.MaxLength = 38;
            this.txtKupacMjesto.Name = "txtKupacMjesto";
            this.txtKupacMjesto.Size = new Size(341, 22);
            this.txtKupacMjesto.TabIndex = 20;
            // 
            // ucRacun
            // 
            this.AutoScaleDimensions = new SizeF(7F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dgMain);
            this.Controls.Add(this.pBottom);
            this.Controls.Add(this.pTop);
            this.Controls.Add(this.grpKupac);
            this.Controls.Add(this.grp1);
            this.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (238)));
            this.Name = "ucRacun";
            this.Size = new Size(1019, 685);
            this.grp1.ResumeLayout(false);
            this.grp1.PerformLayout();
            this.grpKupac.ResumeLayout(false);
            this.grpKupac.PerformLayout();
            this.pTop.ResumeLayout(false);
            this.pTop.PerformLayout();
            this.pBottom.ResumeLayout(false);
            this.pBottom.PerformLayout();
            ((ISupportInitialize) (this.dgMain)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Last row built by the quantity handler; each Enter that adds a row replaces it.
        /// </summary>
        private RacunStavkaPlain stavka;
        /// <summary>
        /// Chooses between two modes. In item-by-item mode rows go to the printer as they are
        /// entered and the print button only finishes the receipt; in batch mode the print button
        /// sends the whole Racun.
        /// </summary>
        private bool StavkaPoStavka;
    }
}
