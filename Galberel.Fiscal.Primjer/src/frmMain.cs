/*
 * Each button runs one self-contained operation against a fiscal device, reached through the
 * fiscal server at localhost. Every click creates a fresh GalberelFiskalniPrinter and sets its
 * device type, working mode and address. It then tests the server and checks the device status,
 * and only continues when both pass. The import and invoice handlers read the local Access
 * database through OleDb: articles from ARTIKLI, customers from KOMITENTI, and invoice lines from
 * RACUNI_STAVKE joined with ARTIKLI. They turn the rows into Artikal, Kupac, Racun and RacunStavka
 * objects and pass them to the driver. Results go to the debug output, and exceptions in the
 * database blocks are shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Galberel.Fiscal.Driver;
using Galberel.Fiscal.Driver.Lists;
using System.Data.OleDb;

namespace Galberel.Fiscal.Primjer
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Builds the buttons from the designer part and wires each Click event to one handler
        /// below. No driver object and no database connection exists until a button is pressed.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only checks whether the fiscal server answers. Every later handler starts with the same
        /// setup and the same server test, so a change to the device type, mode or address has to
        /// be repeated in each handler.
        /// </summary>
        private void btnTestServer_Click(object sender, EventArgs e)
        {
            // The driver and reply objects are created again on every click and nothing is kept
            // between clicks, so each handler configures the driver from scratch.
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            // Device type, mode and address are all set before the first call that talks to the
            // server, in the same order in every handler.
            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            // Each handler uses localhost, so the fiscal server has to run on the same machine as
            // this program.
            fiskalniUredjaj.IPadresa("localhost");

            // Only an OK reply shows a message. Any other reply ends the handler without
            // telling the user.
            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                MessageBox.Show("OK");
            }

            fiskalniUredjaj =  null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Adds the device status check on top of the server test. USPJEH and UPOZORENJE both count
        /// as usable. Any other status, or a server reply other than OK, ends the handler without a
        /// message.
        /// </summary>
        private void btnStatusUredjaja_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                // This two-value gate comes before any database or device work in every handler
                // that follows.
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    MessageBox.Show("OK");
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Reads every ARTIKLI row and sends it to the device with one UpisiArtikal call per row. A
        /// reply other than OK only skips that row's debug line, and the loop goes on. An exception
        /// while reading or converting a row jumps to the catch, so earlier rows stay written and
        /// later rows are never sent.
        /// </summary>
        private void btnUnosArtikala_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    // The Jet 4.0 OLE DB provider runs only in a 32-bit process. The data source
                    // is a relative path resolved against the working directory, so pos.mdb is
                    // found only when the program runs five folder levels below the folder that
                    // holds VB6.
                    String stringKonekcije =
                        "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=..\\..\\..\\..\\..\\VB6\\pos.mdb";
                    OleDbConnection konekcija = new OleDbConnection(stringKonekcije);
                    // With select * the column positions read below depend on the table's column
                    // order: 0 Sifra, 1 Naziv, 2 JM, 3 Cijena, 4 Stopa.
                    OleDbCommand upit =
                        new OleDbCommand("select * from ARTIKLI", konekcija);
                    try
                    {
                        konekcija.Open();
                        // With CommandBehavior.CloseConnection, closing the reader also closes the
                        // connection. The later Close calls then find it already closed, which
                        // OleDbConnection allows without error.
                        OleDbDataReader rdr = upit.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                        while (rdr.Read()) 
                        {
                            Artikal noviArtikal = new Artikal();

                            // GetValue plus ToString accepts either a numeric or a text key
                            // column. For example, an integer 15 becomes "15".
                            noviArtikal.Sifra = rdr.GetValue(0).ToString();
                            // GetString throws when the column is not text or holds DBNull, and
                            // that exception ends the whole loop through the catch.
                            noviArtikal.Naziv = rdr.GetString(1);
                            noviArtikal.JM = rdr.GetString(2);
                            // The (double) unboxing works only when the provider returns a Double.
                            // A Decimal or Single value throws InvalidCastException here.
                            noviArtikal.Cijena = (double)rdr.GetValue(3);
                            // GetInt16 needs a 16-bit integer column. The number is cast to
                            // VrstePoreskihStopa without a range check, so a value with no
                            // matching enum member passes through unchanged.
                            noviArtikal.Stopa = (VrstePoreskihStopa)rdr.GetInt16(4);

                            // kasaOdgovor is overwritten by each row's reply, so after the loop it
                            // holds only the last row's result.
                            kasaOdgovor = fiskalniUredjaj.UpisiArtikal(noviArtikal);
                            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
                            {
                                Debug.WriteLine(noviArtikal.Naziv + ":OK");
                            }
                        }

                        // zatvoriti reader
                        rdr.Close();
                        // zatvoriti konekciju
                        konekcija.Close();
                    }
                    catch (Exception ex)
                    {
                        // Catches failures from opening the database, reading, converting and the
                        // driver calls inside the try. Articles already sent before the failure
                        // are not undone by this code.
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        // zatvoriti konekciju (i njen reader) i kada citanje pukne
                        konekcija.Close();
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Reads the same rows as the one-by-one import but collects them into an ArtikalList and
        /// sends them in a single UpisiArtikle call. Because the send comes after the loop, a
        /// failing row means no article is sent at all.
        /// </summary>
        private void btnArtikliGrupno_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    String stringKonekcije =
                        "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=..\\..\\..\\..\\..\\VB6\\pos.mdb";
                    OleDbConnection konekcija = new OleDbConnection(stringKonekcije);
                    OleDbCommand upit =
                        new OleDbCommand("select * from ARTIKLI", konekcija);
                    try
                    {
                        konekcija.Open();
                        OleDbDataReader rdr = upit.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        // Prepare for Fast Load into Vector List
                        ArtikalList artikli = new ArtikalList();
                        // The loop only reads and builds objects. No device traffic happens until
                        // every row has been added.
                        while (rdr.Read())
                        {
                            Artikal noviArtikal = new Artikal();

                            noviArtikal.Sifra = rdr.GetValue(0).ToString();
                            noviArtikal.Naziv = rdr.GetString(1);
                            noviArtikal.JM = rdr.GetString(2);
                            noviArtikal.Cijena = (double)rdr.GetValue(3);
                            noviArtikal.Stopa = (VrstePoreskihStopa)rdr.GetInt16(4);
                            // dodavanje u vektorsku listu
                            artikli.Dodaj(noviArtikal);
                        }
                        // upis svih artikala u Fiskalni uredjaj svi odjednom!
                        kasaOdgovor = fiskalniUredjaj.UpisiArtikle(artikli);
                        // One reply covers the whole list, so there is no per-article result to
                        // inspect.
                        if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
                        {
                            Debug.WriteLine("OK");
                        }
                        // zatvoriti reader
                        rdr.Close();
                        // zatvoriti konekciju
                        konekcija.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        // zatvoriti konekciju (i njen reader) i kada citanje pukne
                        konekcija.Close();
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Reads the article list back from the device and writes each Naziv to the debug output.
        /// Nothing is written to the device or the database.
        /// </summary>
        private void btnCitajSveArtikle_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    ArtikalList sviArtikli = fiskalniUredjaj.CitajSveArtikle();
                    // ispis imena artikla kao test !
                    for (int i = 0; i < sviArtikli.Ukupno; i++)
                    {
                        // The index runs from 0 to Ukupno - 1, so an empty list (Ukupno 0) prints
                        // nothing. There is no try/catch here, so an exception from the driver
                        // leaves the click handler.
                        Debug.WriteLine(sviArtikli.artikal(i).Naziv);
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Same read-back pattern for customers: CitajSveKupce fills a KupacList, and each Naziv
        /// goes to the debug output.
        /// </summary>
        private void btnUcitajSveKupce_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    KupacList sviKupci = fiskalniUredjaj.CitajSveKupce();
                    // ispis svih kupaca iz liste kupaca, kao test !
                    for (int i = 0; i < sviKupci.Ukupno; i++)
                    {
                        Debug.WriteLine(sviKupci.kupac(i).Naziv);
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Copies every KOMITENTI row into the device with one UpisiKupca call per row. A failing
        /// reply or a failing row behaves the same way as in the one-by-one article import.
        /// </summary>
        private void btnUnesiKupca_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    String stringKonekcije =
                        "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=..\\..\\..\\..\\..\\VB6\\pos.mdb";
                    OleDbConnection konekcija = new OleDbConnection(stringKonekcije);
                    OleDbCommand upit =
                        new OleDbCommand("select * from KOMITENTI", konekcija);
                    try
                    {
                        konekcija.Open();
                        OleDbDataReader rdr = upit.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                        while (rdr.Read())
                        {
                            // A new Kupac is created for each row, so no field values carry over
                            // from the previous customer.
                            Kupac noviKupac = new Kupac();
                            noviKupac.IDbroj = rdr.GetValue(0).ToString();
                            noviKupac.Naziv = rdr.GetString(1);
                            noviKupac.Adresa = rdr.GetString(2);
                            // The postal code is parsed as an integer and formatted back. This
                            // strips surrounding spaces and leading zeros, so " 07100" becomes
                            // "7100". A blank or non-numeric code throws FormatException and stops
                            // the import at that row.
                            noviKupac.PostanskiBroj = Int32.Parse(rdr.GetString(3)).ToString();
                            noviKupac.Grad = rdr.GetString(4);

                            kasaOdgovor = fiskalniUredjaj.UpisiKupca(noviKupac);
                            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
                            {
                                Debug.WriteLine(noviKupac.Naziv + ":OK");
                            }
                        }

                        // zatvoriti reader
                        rdr.Close();
                        // zatvoriti konekciju
                        konekcija.Close();
                    }
                    catch (Exception ex)
                    {
                        // Customers written before the failing row stay in the device.
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        // zatvoriti konekciju (i njen reader) i kada citanje pukne
                        konekcija.Close();
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Builds a complete invoice in memory (one customer, the lines of invoice 1 and a cash
        /// payment) and hands it to the driver in a single StampatiFiskalniRacun call. The printed
        /// receipt therefore reflects only data gathered before that call.
        /// </summary>
        private void btnFiskalniRacun_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    String stringKonekcije =
                        "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=..\\..\\..\\..\\..\\VB6\\pos.mdb";
                    OleDbConnection konekcija = new OleDbConnection(stringKonekcije);
                    // The customer is chosen by a fixed JIB value written into the SQL text.
                    OleDbCommand upit =
                        new OleDbCommand("select * from KOMITENTI where JIB=1234567890123", konekcija);
                    try
                    {
                        konekcija.Open();
                        // No CloseConnection here. The connection has to stay open after the first
                        // reader closes, so the same command can run the line query. With
                        // CloseConnection, the second ExecuteReader would fail on a closed
                        // connection.
                        OleDbDataReader rdr = upit.ExecuteReader();
                        // One Kupac is created before the loop, and each row overwrites its
                        // fields. With several matching rows the last one wins. With no rows, the
                        // invoice carries a Kupac whose fields were never set.
                        Kupac noviKupac = new Kupac();
                        // citanje kupca
                        while (rdr.Read())
                        {
                            noviKupac.IDbroj = rdr.GetValue(0).ToString();
                            noviKupac.Naziv = rdr.GetString(1);
                            noviKupac.Adresa = rdr.GetString(2);
                            noviKupac.PostanskiBroj = Int32.Parse(rdr.GetString(3)).ToString();
                            noviKupac.Grad = rdr.GetString(4);
                        }
                        // zatvoriti primljen rezultat
                        rdr.Close();

                        // novi racun
                        Racun noviRacun = new Racun();
                        // dodavanje kupca u racun
                        noviRacun.Kupac = noviKupac;
                        // citanje svih stavki racuna iz tabele RACUNI_STAVKE za racun broj 1
                        upit.CommandText = 
                            "SELECT RACUNI_STAVKE.BrojStavke, RACUNI_STAVKE.BrojRacuna, RACUNI_STAVKE.Artikal, RACUNI_STAVKE.Kolicina, RACUNI_STAVKE.Cijena, RACUNI_STAVKE.Rabat, ARTIKLI.Naziv, ARTIKLI.JM,  ARTIKLI.StopaPDV FROM RACUNI_STAVKE INNER JOIN ARTIKLI ON RACUNI_STAVKE.Artikal = ARTIKLI.Sifra  where RACUNI_STAVKE.BrojRacuna=1";
                        // The first reader has to be closed before this call, because an OleDb
                        // connection allows only one open reader at a time. The same command
                        // object is reused with new text.
                        rdr = upit.ExecuteReader();
                        // ucitati sve stavke racuna
                        while (rdr.Read())
                        {
                            RacunStavka noviRacunStavka = new RacunStavka();
                            Artikal noviArtikal = new Artikal();

                            // Indexes follow the SELECT list: 2 Artikal, 3 Kolicina, 4 Cijena, 5
                            // Rabat, 6 Naziv, 7 JM, 8 StopaPDV. Columns 0 and 1 are selected but
                            // never read.
                            noviArtikal.Sifra = rdr.GetValue(2).ToString();
                            noviArtikal.Naziv = rdr.GetString(6);
                            noviArtikal.JM = rdr.GetString(7);
                            noviArtikal.Stopa = (VrstePoreskihStopa)rdr.GetInt16(8);
                            // The price comes from the invoice line, not from ARTIKLI, so a line
                            // can carry a price that differs from the article's stored one.
                            // GetDouble also needs a Double column.
                            noviArtikal.Cijena = rdr.GetDouble(4);

                            noviRacunStavka.artikal = noviArtikal;
                            // Kolicina and Rabat are unboxed the same way, so both columns have to
                            // come back as Double.
                            noviRacunStavka.Kolicina = (double)rdr.GetValue(3);
                            noviRacunStavka.Rabat = (double)rdr.GetValue(5);
                            // dodati stavku u listu stavki racuna
                            noviRacun.DodajStavkuRacuna(noviRacunStavka);
                        }
                        // dodavanje nacina placanja
                        noviRacun.DodajVrstuPlacanja(VrstePlacanja.Gotovina, 0.0);
                        // stampanje fiskalnog racuna sa vec unesenim podacima
                        kasaOdgovor = fiskalniUredjaj.StampatiFiskalniRacun(noviRacun);
                        // Only the print reply is checked. The reader and connection are closed
                        // after it, whatever the reply was.
                        if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
                        {
                            Debug.WriteLine("OK");
                        }

                        // zatvoriti reader
                        rdr.Close();
                        // zatvoriti konekciju
                        konekcija.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        // zatvoriti konekciju (i njen reader) i kada citanje pukne
                        konekcija.Close();
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Prints invoice 1 step by step instead of as one object. ZapocniNoviRacun opens the
        /// invoice with the customer. Each line goes out with DodajStavkuRacunaIPrintaj while the
        /// reader is still open, and ZavrsiRacun finishes it. All three calls go through the same
        /// local driver object and have to come in this order.
        /// </summary>
        private void btnFiskalniRacunStavkaPoStavka_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    String stringKonekcije =
                        "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=..\\..\\..\\..\\..\\VB6\\pos.mdb";
                    OleDbConnection konekcija = new OleDbConnection(stringKonekcije);
                    OleDbCommand upit =
                        new OleDbCommand("select * from KOMITENTI where JIB=1234567890123", konekcija);
                    try
                    {
                        konekcija.Open();
                        // The connection is kept open for the second query, for the same reason as
                        // in the grouped invoice handler.
                        OleDbDataReader rdr = upit.ExecuteReader();
                        Kupac noviKupac = new Kupac();
                        // citanje kupca
                        while (rdr.Read())
                        {
                            noviKupac.IDbroj = rdr.GetValue(0).ToString();
                            noviKupac.Naziv = rdr.GetString(1);
                            noviKupac.Adresa = rdr.GetString(2);
                            noviKupac.PostanskiBroj = Int32.Parse(rdr.GetString(3)).ToString();
                            noviKupac.Grad = rdr.GetString(4);
                        }
                        // zatvoriti primljen rezultat
                        rdr.Close();

                        // novi racun
                        Racun noviRacun = new Racun();
                        // dodavanje kupca u racun
                        noviRacun.Kupac = noviKupac;
                        // otvaranje novog racuna u fiskalnom uredjaju
                        kasaOdgovor = fiskalniUredjaj.ZapocniNoviRacun(noviRacun);

                        // citanje svih stavki racuna iz tabele RACUNI_STAVKE za racun broj 1
                        upit.CommandText = 
                            "SELECT RACUNI_STAVKE.BrojStavke, RACUNI_STAVKE.BrojRacuna, RACUNI_STAVKE.Artikal, RACUNI_STAVKE.Kolicina, RACUNI_STAVKE.Cijena, RACUNI_STAVKE.Rabat, ARTIKLI.Naziv, ARTIKLI.JM,  ARTIKLI.StopaPDV FROM RACUNI_STAVKE INNER JOIN ARTIKLI ON RACUNI_STAVKE.Artikal = ARTIKLI.Sifra  where RACUNI_STAVKE.BrojRacuna=1";
                        // The replies from ZapocniNoviRacun and from each line call are stored in
                        // kasaOdgovor and overwritten without a check, so lines are still sent
                        // after a failed opening reply.
                        rdr = upit.ExecuteReader();
                        // ucitati sve stavke racuna
                        while (rdr.Read())
                        {
                            RacunStavka noviRacunStavka = new RacunStavka();
                            Artikal noviArtikal = new Artikal();

                            noviArtikal.Sifra = rdr.GetValue(2).ToString();
                            noviArtikal.Naziv = rdr.GetString(6);
                            noviArtikal.JM = rdr.GetString(7);
                            noviArtikal.Stopa = (VrstePoreskihStopa)rdr.GetInt16(8);
                            noviArtikal.Cijena = rdr.GetDouble(4);

                            noviRacunStavka.artikal = noviArtikal;
                            noviRacunStavka.Kolicina = (double)rdr.GetValue(3);
                            noviRacunStavka.Rabat = (double)rdr.GetValue(5);
                            // dodavanje stavke racuna u fiskalni uredjaj
                            kasaOdgovor = fiskalniUredjaj.DodajStavkuRacunaIPrintaj(noviRacunStavka);
                        }
                        // dodavanje vrste placanja
                        noviRacun.DodajVrstuPlacanja(VrstePlacanja.Gotovina, 0.0);
                        // zavrsetak racuna u fiskalnom uredjaju
                        kasaOdgovor = fiskalniUredjaj.ZavrsiRacun();
                        // Only the ZavrsiRacun reply reaches this check.
                        if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
                        {
                            Debug.WriteLine("OK");
                        }

                        // zatvoriti reader
                        rdr.Close();
                        // zatvoriti konekciju
                        konekcija.Close();
                    }
                    catch (Exception ex)
                    {
                        // An exception here can come after some lines were already sent to the
                        // device by DodajStavkuRacunaIPrintaj.
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        // zatvoriti konekciju (i njen reader) i kada citanje pukne
                        konekcija.Close();
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Builds the same customer, invoice-1 lines and cash payment as the grouped invoice
        /// handler, but passes them to StampatiReklamiraniRacun.
        /// </summary>
        private void btnReklamiraniRacun_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();
            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    String stringKonekcije =
                        "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=..\\..\\..\\..\\..\\VB6\\pos.mdb";
                    OleDbConnection konekcija = new OleDbConnection(stringKonekcije);
                    OleDbCommand upit =
                        new OleDbCommand("select * from KOMITENTI where JIB=1234567890123", konekcija);
                    try
                    {
                        konekcija.Open();
                        OleDbDataReader rdr = upit.ExecuteReader();
                        Kupac noviKupac = new Kupac();
                        // citanje kupca
                        while (rdr.Read())
                        {
                            noviKupac.IDbroj = rdr.GetValue(0).ToString();
                            noviKupac.Naziv = rdr.GetString(1);
                            noviKupac.Adresa = rdr.GetString(2);
                            noviKupac.PostanskiBroj = Int32.Parse(rdr.GetString(3)).ToString();
                            noviKupac.Grad = rdr.GetString(4);
                        }
                        // zatvoriti primljen rezultat
                        rdr.Close();

                        // novi racun
                        Racun noviRacun = new Racun();
                        // dodavanje kupca u racun
                        noviRacun.Kupac = noviKupac;
                        // citanje svih stavki racuna iz tabele RACUNI_STAVKE za racun broj 1
                        upit.CommandText = 
                            "SELECT RACUNI_STAVKE.BrojStavke, RACUNI_STAVKE.BrojRacuna, RACUNI_STAVKE.Artikal, RACUNI_STAVKE.Kolicina, RACUNI_STAVKE.Cijena, RACUNI_STAVKE.Rabat, ARTIKLI.Naziv, ARTIKLI.JM,  ARTIKLI.StopaPDV FROM RACUNI_STAVKE INNER JOIN ARTIKLI ON RACUNI_STAVKE.Artikal = ARTIKLI.Sifra  where RACUNI_STAVKE.BrojRacuna=1";
                        rdr = upit.ExecuteReader();
                        // ucitati sve stavke racuna
                        while (rdr.Read())
                        {
                            RacunStavka noviRacunStavka = new RacunStavka();
                            Artikal noviArtikal = new Artikal();

                            noviArtikal.Sifra = rdr.GetValue(2).ToString();
                            noviArtikal.Naziv = rdr.GetString(6);
                            noviArtikal.JM = rdr.GetString(7);
                            noviArtikal.Stopa = (VrstePoreskihStopa)rdr.GetInt16(8);
                            noviArtikal.Cijena = rdr.GetDouble(4);

                            noviRacunStavka.artikal = noviArtikal;
                            noviRacunStavka.Kolicina = (double)rdr.GetValue(3);
                            noviRacunStavka.Rabat = (double)rdr.GetValue(5);
                            // dodati stavku u listu stavki racuna
                            noviRacun.DodajStavkuRacuna(noviRacunStavka);
                        }
                        // dodavanje nacina placanja
                        noviRacun.DodajVrstuPlacanja(VrstePlacanja.Gotovina, 0.0);
                        // stampanje reklamiranog racuna sa vec unesenim podacima
                        kasaOdgovor = fiskalniUredjaj.StampatiReklamiraniRacun(noviRacun);
                        // Only the reklamirani print reply is checked, in the same way as for the
                        // normal invoice.
                        if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
                        {
                            Debug.WriteLine("OK");
                        }

                        // zatvoriti reader
                        rdr.Close();
                        // zatvoriti konekciju
                        konekcija.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        // zatvoriti konekciju (i njen reader) i kada citanje pukne
                        konekcija.Close();
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }

        /// <summary>
        /// Prints the daily report once the server and status checks pass. There is no database
        /// work and no try/catch, so a driver exception leaves the handler.
        /// </summary>
        private void btnDnevniIzvjestaj_Click(object sender, EventArgs e)
        {
            GalberelFiskalniPrinter fiskalniUredjaj = new GalberelFiskalniPrinter();
            KasaOdgovor kasaOdgovor = new KasaOdgovor();

            fiskalniUredjaj.VrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;
            fiskalniUredjaj.PromjeniRezimRada(RezimRada.StampaIRadSaBazom);
            fiskalniUredjaj.IPadresa("localhost");

            kasaOdgovor = fiskalniUredjaj.TestirajGalberelFiscalServer();

            if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                StatusUredjaja status = fiskalniUredjaj.ProvjeriStatusUredjaja();
                if (status == StatusUredjaja.USPJEH || status == StatusUredjaja.UPOZORENJE)
                {
                    // The report reply only decides whether "OK" is written to the debug output.
                    // No message box is shown either way.
                    kasaOdgovor = fiskalniUredjaj.StampatiDnevniIzvjestaj();
                    if (kasaOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
                    {
                        Debug.WriteLine("OK");
                    }
                }
            }

            fiskalniUredjaj = null;
            kasaOdgovor = null;
        }
    }
}
