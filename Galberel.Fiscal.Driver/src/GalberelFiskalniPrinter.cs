using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Runtime.InteropServices;
using Galberel.Fiscal.Driver.Lists;


namespace Galberel.Fiscal.Driver
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "GalberelFiskalniPrinter", IsNullable = false)]
    [ClassInterface(ClassInterfaceType.None)]
    public class GalberelFiskalniPrinter:Interfaces.IGalberelFiskalniPrinter
    {
        /// <summary>
        /// Bill being collected outside item-by-item mode, or the bill opened by
        /// ZapocniNoviRacun(Racun) for ZavrsiRacun; null when no bill is pending. Shared by the
        /// Dodaj* methods, the Stampati*Racun methods and PromijeniRezimProdaje.
        /// </summary>
        private Racun _racun;
        /// <summary>
        /// Server endpoint defaults; every request URL is rebuilt from _ipadresa and _port at call
        /// time, so changing either affects all later calls.
        /// </summary>
        private int _port=8085;
        private string _ipadresa="localhost";
        private StatusUredjaja _status = StatusUredjaja.Normalan;
        private RezimRada _rezim = RezimRada.Normalan;
        /// <summary>
        /// Request number sent with most requests. The text "0" means unset: the print methods then
        /// generate a random number per request instead. ZapocniNoviRacun(double) in item-by-item
        /// mode overwrites it with the bill number.
        /// </summary>
        private string _broj = "0";
        /// <summary>
        /// Sale mode; starts as StampaSvihStavki, where items are collected locally, and is changed
        /// only through PromijeniRezimProdaje.
        /// </summary>
        private RezimProdaje _rezimprodaje = RezimProdaje.StampaSvihStavki;
        /// <summary>
        /// Defaults for communication type and device model, replaced through
        /// PromijeniVrstuKomunikacije and the VrstaUredjaja property.
        /// </summary>
        private VrstaKomunikacije _komunikacija = VrstaKomunikacije.PrekoGalberelFiscalServera;
        private VrsteFiskalnihUredjaja _vrstaUredjaja = VrsteFiskalnihUredjaja.HSMHellMKIII;

        /// <summary>
       /// Konstruktor fiskalnog uređaja koji inicijalizuje vrijednosti po default-u ip adrese i porta.
       /// </summary>
       public  GalberelFiskalniPrinter()
        { 
        }

       /// <summary>
       /// Konstruktor fiskalnog uređaja koji inicijalizuje vrijednosti.
       /// </summary>
       /// <param name="ipadresa">IP adresa računara na kome se nalazi fiskalni server.</param>
       /// <param name="port">Broj porta računara na kome se nalazi fiskalni server.</param>
       public GalberelFiskalniPrinter(string ipadresa,int port)
       {
           this._ipadresa = ipadresa;
           this._port = port;
       }

       /// <summary>
       /// Štampa Duplikat Fiskalnog Računa.
       /// </summary>
       /// <param name="brojRacuna">Broj računa za duplikat.</param>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiDuplikatFiskalnogRacuna(double brojRacuna)
       {
           // Numbering step shared by most print methods: while BrojZahtjeva is still "0", a new
           // Random gives Next(999999), a number from 0 to 999998, so consecutive requests usually
           // carry different numbers; otherwise the shared number is reused unchanged.
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajDuplikatFiskalnogRacuna;
           // The bill number is sent as text from double.ToString(), which follows the current
           // culture: 1234 becomes "1234", and a fractional value would use the culture's decimal
           // separator.
           lZahtjev.AddParametar("BrojRacuna", brojRacuna.ToString());
           return PostZahtjev(lZahtjev, "StampatiDuplikatFiskalnogRacuna");
       }

       /// <summary>
       /// Štampa Duplikat Reklamiranog Računa.
       /// </summary>
       /// <param name="brojRacuna">Broj računa za duplikat.</param>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiDuplikatReklamiranogRacuna(double brojRacuna)
       {
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajDuplikatReklamiranogRacuna;
           // Same parameter name "BrojRacuna" as the fiscal duplicate; only the request kind and
           // endpoint differ.
           lZahtjev.AddParametar("BrojRacuna", brojRacuna.ToString());
           return PostZahtjev(lZahtjev, "StampatiDuplikatReklamiranogRacuna");
       }

       /// <summary>
       /// Štampa izvještaj -presjek stanja.
       /// </summary>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiPresjekStanja()
       {
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajDuplikatFiskalnogRacuna;
           return PostZahtjev(lZahtjev, "StampatiPresjekStanja");
       }

       /// <summary>
       /// Štampa duplikat izvještaja presječnog stanja.
       /// </summary>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiDuplikatPresjekaStanja()
       {
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajDuplikatPresjekaStanja;
           return PostZahtjev(lZahtjev, "StampatiDuplikatPresjekaStanja");
       }

       /// <summary>
       /// Štampa izvještaj -dnevni izvještaj
       /// </summary>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiDnevniIzvjestaj()
       {
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajDuplikatReklamiranogRacuna;
           return PostZahtjev(lZahtjev, "StampatiDnevniIzvjestaj");
       }

       /// <summary>
       /// Štampa duplikat izvještaja za dnevni izvještaj.
       /// </summary>
       /// <param name="BrojDnevnogIzvjestaja">Broj dnevnog izvještaja za koji se parvi duplikat.</param>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiDuplikatDnevnogIzvjestaja(int BrojDnevnogIzvjestaja)
       {
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.PovrationNovca;
           // The report number is an int, so it is sent as plain digits, e.g. 7 becomes "7".
           lZahtjev.AddParametar("BrojDnevnogIzvjestaja", BrojDnevnogIzvjestaja.ToString());
           return PostZahtjev(lZahtjev, "StampatiDuplikatDnevnogIzvjestaja");
       }

       /// <summary>
       /// Štampa izvještaj - periodični izvještaj.
       /// </summary>
       /// <param name="odDatuma">Početni datum za periodični izvještaj.</param>
       /// <param name="doDatuma">Krajnji datum za periodični izvještaj.</param>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiPeriodicniIzvjestaj(DateTime odDatuma, DateTime doDatuma)
       {
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajPeriodicniIzvjestaj;
           // Both dates go out through DateTime.ToString() with no format, so their text follows
           // this machine's current culture and includes the time of day.
           lZahtjev.AddParametar("odDatuma", odDatuma.ToString());
           lZahtjev.AddParametar("doDatuma", doDatuma.ToString());
           return PostZahtjev(lZahtjev, "StampatiPeriodicniIzvjestaj");
       }

       /// <summary>
       /// Štampa duplikat izvještaja za periodični izvještaj.
       /// </summary>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiDuplikatPeriodicnogIzvjestaja()
       {
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajDuplikatPeriodicnogIzvjestaja;
           return PostZahtjev(lZahtjev, "StampatiDuplikatPeriodicnogIzvjestaja");
       }

       /// <summary>
       /// Štampa nefiskalni dokument -izvještaj.
       /// </summary>
       /// <param name="dokument">String koji treba da se odštampa.</param>
       /// <returns>Vraća status urđaja</returns>
       public KasaOdgovor StampatiNefiskalniDokument(string dokument)
       {
           Zahtjev lZahtjev = new Zahtjev();
           if (this.BrojZahtjeva == "0")
               lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
           else
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
         
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajDuplikatPresjekaStanja;
           // The document text is passed unchanged as the single parameter "Text".
           lZahtjev.AddParametar("Text",dokument);
           return PostZahtjev(lZahtjev, "StampatiNefiskalniDokument");
       }

       /// <summary>
       /// Vrsta fiskalnog uređaja kojim upravlja fiskalni server.
       /// </summary>
       public VrsteFiskalnihUredjaja VrstaUredjaja
       {
           get { return _vrstaUredjaja; }
           set { _vrstaUredjaja = value; }
       }

       /// <summary>
       /// Postavlja adresu računara na kome se nalazi fiskalni server.
       /// </summary>
       public void IPadresa(string ipadresa)
       {
           // Changes only the address; the port stays as set by the constructor or
           // Inicijalizacija.
           this._ipadresa = ipadresa;
       }

       /// <summary>
       /// Provjerava da li fiskalni server odgovara.
       /// </summary>
       public KasaOdgovor TestirajGalberelFiscalServer()
       {
           Zahtjev lZahtjev = new Zahtjev();
           // Unlike the print methods, this sends BrojZahtjeva as is, so the request carries "0"
           // when no number was set.
           lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           return PostZahtjev(lZahtjev, "TestirajGalberelFiscalServer");
       }

       /// <summary>
       /// Provjerava status fiskalnog uređaja.
       /// </summary>
       /// <returns>USPJEH, UPOZORENJE kada odgovor nosi upozorenje, ili GRESKA.</returns>
       public StatusUredjaja ProvjeriStatusUredjaja()
       {
           Zahtjev lZahtjev = new Zahtjev();
           lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           // The status is derived in order: any non-OK reply, including the local error
           // PostZahtjev builds when no server answers, gives GRESKA; otherwise the first message
           // named "Upozorenje" gives UPOZORENJE; otherwise USPJEH.
           KasaOdgovor lOdgovor = PostZahtjev(lZahtjev, "ProvjeriStatusUredjaja");
           if (lOdgovor.VrstaOdgovora != VrsteOdgovora.OK)
               return StatusUredjaja.GRESKA;
           // Only the message name is compared; message text and codes are not read.
           foreach (Odgovor odgovor in lOdgovor.Odgovori)
           {
               if (odgovor.Naziv == "Upozorenje")
                   return StatusUredjaja.UPOZORENJE;
           }
           return StatusUredjaja.USPJEH;
       }

       /// <summary>
       /// Upisuje kupca u memoriju kupaca printera.
       /// </summary>
       public KasaOdgovor UpisiKupca(Kupac kupac)
       {
           // The customer travels as NoviObjekat of a NoviZahtjev; no VrstaZahtjeva is set, so the
           // endpoint name alone identifies the operation.
           NoviZahtjev<Kupac> lZahtjev = new NoviZahtjev<Kupac>();
           lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
           lZahtjev.NoviObjekat = kupac;
           return PostZahtjev(lZahtjev, "UpisiKupca");
       }

       public ArtikalList CitajSveArtikle()
       {
           ArtikalList aList = null;
           string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
           // Posts an empty Zahtjev directly rather than through PostZahtjev, so a missing reply
           // yields null instead of an error reply; callers must check for null.
           XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/CitajSveArtikle", XmlUpload.SerializeObject(new Zahtjev(), typeof(Zahtjev)));
           if (lDoc != null)
               aList = (ArtikalList)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(ArtikalList));
           return aList;
       }

       public KupacList CitajSveKupce()
       {
           KupacList kList = null;
           string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
           // Same pattern as CitajSveArtikle: a missing reply leaves the result null.
           XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/CitajSveKupce", XmlUpload.SerializeObject(new Zahtjev(), typeof(Zahtjev)));
           if (lDoc != null)
               kList = (KupacList)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(KupacList));
           return kList;
       }

       /// <summary>
       /// Otvara račun stavka po stavka za dati račun (s kupcem) i čuva ga do ZavrsiRacun.
       /// </summary>
       public KasaOdgovor ZapocniNoviRacun(Racun racun)
       {
           // The bill is kept in _racun before posting, so ZavrsiRacun can later send its payments
           // whatever this request returns.
           _racun = racun;
           NoviZahtjev<Racun> lZahtjev = new NoviZahtjev<Racun>();
           // The bill number doubles as the request number, here and for the payment requests
           // ZavrsiRacun sends later.
           lZahtjev.BrojZahtjeva = racun.BrojRacuna;
           lZahtjev.VrstaZahtjeva = VrsteZahtjeva.UnosStavkePoStavkuNaFiskalniRacun;
           lZahtjev.NoviObjekat = racun;
           return PostZahtjev(lZahtjev, "ZapocniNoviRacun");
       }

       /// <summary>
       /// Šalje vrste plaćanja računa otvorenog sa ZapocniNoviRacun(Racun) i zatvara ga.
       /// </summary>
       public KasaOdgovor ZavrsiRacun()
       {
           // Expects ZapocniNoviRacun(Racun) to have set _racun, whose payment list is read
           // directly.
           KasaOdgovor lOdgovor = new KasaOdgovor();
           // Payments are posted one by one in list order; the first non-OK reply ends the loop
           // and is returned, so later payments are not sent. With an empty list, the KasaOdgovor
           // built above is returned without any request.
           foreach (VrstaPlacanja vp in _racun.VrstePlacanja)
           {
               NoviZahtjev<VrstaPlacanja> lZahtjev = new NoviZahtjev<VrstaPlacanja>();
               lZahtjev.BrojZahtjeva = _racun.BrojRacuna;
               lZahtjev.NoviObjekat = vp;
               lOdgovor = PostZahtjev(lZahtjev, "DodajVrstuPlacanja");
               if (lOdgovor.VrstaOdgovora != VrsteOdgovora.OK)
                   break;
           }
           // The pending bill is dropped whether or not every payment was accepted.
           _racun = null;
           return lOdgovor;
       }

       /// <summary>
       /// Shared request number backed by _broj; any value other than "0" makes the print methods
       /// reuse it for every request.
       /// </summary>
       public string BrojZahtjeva
       {
           get { return _broj; }
           set { _broj = value; }
       }

   
        /// <summary>
        /// Za prebacivanje kase u neki od režima rada
        /// </summary>
        /// <param name="NoviRezim">Vrsta režima rada u koji se želi nova kase</param>
        /// <returns>True za uspješnu promjenu režima rada. False u slučaju greške</returns>
        public bool PromjeniRezimRada(RezimRada NoviRezim)
        {
            // Same numbering rule as the print methods.
            Zahtjev lZahtjev = new Zahtjev();
            if (this.BrojZahtjeva == "0")
                lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
            else
                lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.PromjeniRezimRada;
            // The mode travels as its enum name, e.g. RezimRada.Normalan becomes "Normalan".
            lZahtjev.AddParametar("RezimRada", NoviRezim.ToString());
            KasaOdgovor lOdgovor = PostZahtjev(lZahtjev, "PromjeniRezimRada");
            // The reply is reduced to true only for VrsteOdgovora.OK; its messages do not reach
            // the caller.
            if (lOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public KasaOdgovor ZapocniNoviRacun(double brojracuna)
        {
            // In item-by-item mode the bill number becomes BrojZahtjeva, e.g. 15 becomes "15", so
            // later DodajKupca, DodajStavkuRacuna and DodajVrstuPlacanja requests carry it, and
            // the server is asked to open the bill.
            if (_rezimprodaje == RezimProdaje.StampaStavkaPoStavka)
            {
                Zahtjev lZahtjev = new Zahtjev();
                this.BrojZahtjeva = brojracuna.ToString();
                lZahtjev.BrojZahtjeva = brojracuna.ToString();
                lZahtjev.VrstaZahtjeva = VrsteZahtjeva.UnosStavkePoStavkuNaFiskalniRacun;
                return PostZahtjev(lZahtjev, "ZapocniNoviRacun");
            }
            else
            {
                // In any other mode, a pending bill is replaced by an empty one with this number,
                // and OK is answered locally without contacting the server.
                _racun = new Racun();
                _racun.BrojRacuna = brojracuna.ToString();
                KasaOdgovor lOdgovor = new KasaOdgovor();
                lOdgovor.VrstaOdgovora = VrsteOdgovora.OK;
                return lOdgovor;
            }
        }

        /// <summary>
       /// Započinje štampanje reklamiranog računa.
       /// </summary>
        /// <param name="brojracuna">Broj računa koji se reklamira.</param>
       /// <returns>Vraća status urđaja</returns>
        public KasaOdgovor ZapocniNoviReklamiraniRacun(double brojracuna)
        {
            // Mirrors ZapocniNoviRacun(double), including the local OK outside item-by-item mode;
            // only the endpoint name differs.
            if (_rezimprodaje == RezimProdaje.StampaStavkaPoStavka)
            {
                Zahtjev lZahtjev = new Zahtjev();
                this.BrojZahtjeva = brojracuna.ToString();
                lZahtjev.BrojZahtjeva = brojracuna.ToString();
                lZahtjev.VrstaZahtjeva = VrsteZahtjeva.UnosStavkePoStavkuNaFiskalniRacun;
                return PostZahtjev(lZahtjev, "ZapocniNoviReklamiraniRacun");
            }
            else
            {
                _racun = new Racun();
                _racun.BrojRacuna = brojracuna.ToString();
                KasaOdgovor lOdgovor = new KasaOdgovor();
                lOdgovor.VrstaOdgovora = VrsteOdgovora.OK;
                return lOdgovor;
            }
        }

        public KasaOdgovor DodajKupca(string ibk, string nazivKupca, 
            string adresaKupca, string postanskibroj, string grad)
        {
            // The customer is built the same way in both modes; only where it goes differs.
            Kupac lKupac = new Kupac();
            lKupac.IDbroj = ibk;
            lKupac.Naziv = nazivKupca;
            lKupac.Adresa = adresaKupca;
            lKupac.PostanskiBroj = postanskibroj;
            lKupac.Grad = grad;

            // Item-by-item mode sends the customer at once under BrojZahtjeva. Otherwise it is
            // attached to _racun, which is created if no bill is open, replacing any customer set
            // earlier.
            if (_rezimprodaje == RezimProdaje.StampaStavkaPoStavka)
            {
                NoviZahtjev<Kupac> lZahtjev = new NoviZahtjev<Kupac>();
                lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
                lZahtjev.VrstaZahtjeva = VrsteZahtjeva.KupacPoStavkuUnos;
                lZahtjev.NoviObjekat = lKupac;
                return PostZahtjev(lZahtjev, "DodajKupca");
            }
            else
            {
                if (_racun == null)
                    _racun = new Racun();
                _racun.Kupac = lKupac;
                KasaOdgovor lOdgovor = new KasaOdgovor();
                lOdgovor.VrstaOdgovora = VrsteOdgovora.OK;
                return lOdgovor;
            }
        }

       public KasaOdgovor DodajStavkuRacuna(
           string sifraArtikla, 
           string NazivArtikla, 
           string JM, 
           VrstePoreskihStopa porez, 
           double cijena, 
           double kolicina, 
           double rabat)
        {
           // The item's article gets only code, name, unit, tax rate and price; group and PLU keep
           // their defaults.
           RacunStavka stavka = new RacunStavka();
           Artikal artikal = new Artikal();
           artikal.Sifra = sifraArtikla;
           artikal.Naziv = NazivArtikla;
           artikal.JM = JM;
           artikal.Stopa = porez;
           artikal.Cijena = cijena;
           stavka.artikal = artikal;
           stavka.Kolicina = kolicina;
           stavka.Rabat = rabat;

           // Item-by-item mode posts the item at once. Otherwise it is appended to _racun, which
           // is created if absent, and OK is answered without contacting the server.
           if (_rezimprodaje == RezimProdaje.StampaStavkaPoStavka)
           {
               NoviZahtjev<RacunStavka> lZahtjev = new NoviZahtjev<RacunStavka>();
               lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
               lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StavkaPoStavkuUnos;
               lZahtjev.NoviObjekat = stavka;
               return PostZahtjev(lZahtjev, "DodajStavkuRacuna");
           }
           else
           {
               if (_racun == null)
                   _racun = new Racun();
               _racun.DodajStavkuRacuna(stavka);
               KasaOdgovor lOdgovor = new KasaOdgovor();
               lOdgovor.VrstaOdgovora = VrsteOdgovora.OK;
               return lOdgovor; 
           }
        }
        
        public KasaOdgovor DodajVrstuPlacanja(VrstePlacanja placanje, double iznos)
        {
                VrstaPlacanja vp = new VrstaPlacanja();
                vp.Oznaka = placanje;
                vp.Iznos = iznos;
           
            
            // Item-by-item mode posts the payment immediately under BrojZahtjeva and sets no
            // VrstaZahtjeva.
            if (_rezimprodaje == RezimProdaje.StampaStavkaPoStavka)
            {
                NoviZahtjev<VrstaPlacanja> lZahtjev = new NoviZahtjev<VrstaPlacanja>();
                lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
                lZahtjev.NoviObjekat = vp;
                return PostZahtjev(lZahtjev, "DodajVrstuPlacanja");
            }
            else
            {
                if (_racun == null)
                    _racun = new Racun();
                _racun.DodajVrstuPlacanja(placanje, iznos);
                // Outside item-by-item mode, an amount of exactly 0 marks the last payment: it is
                // recorded, then the whole bill is printed through StampatiFiskalniRacun. For
                // example, a payment of 50 followed by a payment of 0 stores both and prints on
                // the second call. _racun stays set after printing.
                if (iznos == 0)
                {
                    return StampatiFiskalniRacun(_racun);
                }
                else
                {
                    KasaOdgovor lOdgovor = new KasaOdgovor();
                    lOdgovor.VrstaOdgovora = VrsteOdgovora.OK;
                    return lOdgovor;
                }
            }
        }

        /// <summary>
        /// Posts a ready-made item to the server in any sale mode, under BrojZahtjeva and through
        /// the same endpoint as item-by-item DodajStavkuRacuna.
        /// </summary>
        public KasaOdgovor DodajStavkuRacunaIPrintaj(RacunStavka stavka)
        {
                NoviZahtjev<RacunStavka> lZahtjev = new NoviZahtjev<RacunStavka>();
                lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
                lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StavkaPoStavkuUnos;
                lZahtjev.NoviObjekat = stavka;
                return PostZahtjev(lZahtjev, "DodajStavkuRacuna");
        }
        
        public KasaOdgovor BrisiStavkuRacuna(
            string sifraArtikla, 
            string NazivArtikla, 
            string JM, 
            VrstePoreskihStopa porez, 
            double cijena, 
            double kolicina, 
            double rabat)
        {
            RacunStavka stavka = new RacunStavka();
            Artikal artikal = new Artikal();
            artikal.Sifra = sifraArtikla;
            artikal.Naziv = NazivArtikla;
            artikal.JM = JM;
            artikal.Stopa = porez;
            artikal.Cijena = cijena;
            stavka.artikal = artikal;
            stavka.Kolicina = kolicina;
            stavka.Rabat = rabat;

             // Item-by-item mode asks the server to remove the item.
             if (_rezimprodaje == RezimProdaje.StampaStavkaPoStavka)
             {
                 NoviZahtjev<RacunStavka> lZahtjev = new NoviZahtjev<RacunStavka>();
                  lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
                  lZahtjev.VrstaZahtjeva = VrsteZahtjeva.BrisiStavkuRacuna;
                  lZahtjev.NoviObjekat = stavka;
                 return PostZahtjev(lZahtjev,"BrisiStavkuRacuna");
             }
             else
             {
                 // Otherwise the first stored item whose code, price, quantity and discount all
                 // equal the arguments is removed; name, unit and tax rate are not compared. The
                 // break right after Remove is needed because continuing a foreach over a modified
                 // List throws InvalidOperationException. OK is returned even when nothing
                 // matched.
                 foreach (RacunStavka rs in _racun.StavkeRacuna)
                 {
                     if (rs.artikal.Sifra == artikal.Sifra && rs.artikal.Cijena == cijena
                         && rs.Kolicina == kolicina && rs.Rabat == rabat)
                     {
                        _racun.StavkeRacuna.Remove(rs);
                        break;
                     }
                 }
                 KasaOdgovor lOdgovor = new KasaOdgovor();
                 lOdgovor.VrstaOdgovora = VrsteOdgovora.OK;
                 return lOdgovor; 
             }
        }


        public KasaOdgovor PrekiniRacun()
        {
            // Sends a cancel request under BrojZahtjeva; the local _racun is left as it is.
            Zahtjev lZahtjev = new Zahtjev();
            lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.PrekiniStampanjeRacuna;
            return PostZahtjev(lZahtjev, "PrekiniRacun");
        }

        public KasaOdgovor StampatiFiskalniRacun(Racun racun)
        {
            // A whole bill is printed only in StampaSvihStavki mode, with its bill number as the
            // request number. In any other mode the pending bill is discarded and an error reply
            // is returned without contacting the server.
            if (_rezimprodaje == RezimProdaje.StampaSvihStavki)
            {
                NoviZahtjev<Racun> lZahtjev = new NoviZahtjev<Racun>();
                lZahtjev.BrojZahtjeva = racun.BrojRacuna;
                lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajFiskalniRacun;
                lZahtjev.NoviObjekat = racun;
                return PostZahtjev(lZahtjev, "StampatiFiskalniRacun");
            }
            else
            {
                _racun = null;
                KasaOdgovor lOdgovor = new KasaOdgovor();
                lOdgovor.VrstaOdgovora = VrsteOdgovora.Greska;
                return lOdgovor;
            }
        }

        public KasaOdgovor StampatiReklamiraniRacun(Racun racun)
        {
            // Same mode rule as StampatiFiskalniRacun, but for a refund bill.
            if (_rezimprodaje == RezimProdaje.StampaSvihStavki)
            {
                NoviZahtjev<Racun> lZahtjev=new NoviZahtjev<Racun>();
                lZahtjev.BrojZahtjeva = racun.BrojRacuna;
                lZahtjev.VrstaZahtjeva = VrsteZahtjeva.StampajReklamiraniRacun;
                lZahtjev.NoviObjekat = racun;
                return PostZahtjev(lZahtjev, "StampatiReklamiraniRacun");
            }
            else
            {
                _racun = null;
                KasaOdgovor lOdgovor = new KasaOdgovor();
                lOdgovor.VrstaOdgovora = VrsteOdgovora.Greska;
                return lOdgovor;
            }
        }

       /// <summary>
       /// Upisuje artikl u bazu podataka artikala.
       /// </summary>
       /// <param name="artikal">Instanca klase Artikal koja se treba upisati.</param>
       /// <returns>Vraća status urđaja</returns>
        public KasaOdgovor UpisiArtikal(Artikal artikal)
        {
            NoviZahtjev<Artikal> lZahtjev = new NoviZahtjev<Artikal>();
            // Always uses a new random request number and ignores BrojZahtjeva.
            lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.UpisiArtikal;
            lZahtjev.NoviObjekat = artikal;
            return PostZahtjev(lZahtjev, "UpisiArtikal");
        }

        /// <summary>
        /// Prekida komunikaciju od fiskalnog uređaja do računara.
        /// </summary>
        /// <returns>Vraća status urđaja</returns>
        public KasaOdgovor NapustiFiskalniPrinter()
        {
            Zahtjev lZahtjev = new Zahtjev();
            lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.NapustiFiskalniPrinter;
            return PostZahtjev(lZahtjev, "NapustiFiskalniPrinter");
        }

        public KasaOdgovor ResetZahtjevaNaServeru()
        {
            // The body is just the serialized bool false, not a Zahtjev.
            return PostZahtjev(false, "ResetZahtjevaNaServeru");
        }

        private KasaOdgovor PostZahtjev<T>(T zahtjev, string address)
        {
            KasaOdgovor lOdgovor = new KasaOdgovor();
            string serveraddress ="http://" + this._ipadresa + ":" + this._port.ToString();
            // Passing typeof(T) means the declared type drives the XML, e.g. NoviZahtjev<Kupac>
            // for UpisiKupca, or Operator for the login calls.
            string SerializedString = XmlUpload.SerializeObject(zahtjev,typeof(T));
            XmlDocument lDoc=XmlUpload.PostXMLTransaction(serveraddress+"/" + address, SerializedString);
            // When XmlUpload returns no document, callers get a local Greska reply with the
            // message "Ne postoji konekcija na server!" and code 305 instead of null.
            if (lDoc == null)
            {
                    lOdgovor.VrstaOdgovora = VrsteOdgovora.Greska;
                    lOdgovor.DodajOdgovor("Ne postoji konekcija na server!", 305);
            }

            else {
                lOdgovor = (KasaOdgovor)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(KasaOdgovor));
            }
            return lOdgovor;
        }

        public ArtikalList CitajArtikle(double odSifre, double doSifre)
        {
            ArtikalList aList = null;
            // The code range is sent as a two-element List<double> in the order odSifre, doSifre;
            // a missing reply yields null.
            List<double> list = new List<double>();
            list.Add(odSifre);
            list.Add(doSifre);
            string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
            string SerializedString = XmlUpload.SerializeObject(list, typeof(List<double>));
            XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/CitajArtikle", SerializedString);
            if (lDoc != null)
                 aList=(ArtikalList)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(ArtikalList)); 
            return aList;
         }

        public Artikal CitajArtikal(double sifra)
        {
            Artikal lArtikal = null;
            string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
            // The bare double code is the whole request body; a missing reply yields null.
            string SerializedString = XmlUpload.SerializeObject(sifra, typeof(double));
            XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/CitajArtikal", SerializedString);
            if (lDoc != null)
                lArtikal = (Artikal)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(Artikal));
            return lArtikal;
        }

        /// <summary>
        /// Registruje povećanja novčanog iznosa u novčanici - vremenski period od poziva do povratka iz funkcije.
        /// </summary>
        /// <param name="placanje">Podatak o tipu plaćanja, gotovina, virman, kartica.</param>
        /// <param name="iznos">U koliko treba povećati trenutni podatak, u trenutku poziva.</param>
        public KasaOdgovor UnosNovca(VrstePlacanja placanje,double iznos)
        {
            // Amount and payment type travel in a new VrstaPlacanja as NoviObjekat, under
            // BrojZahtjeva.
            NoviZahtjev<VrstaPlacanja> lZahtjev = new NoviZahtjev<VrstaPlacanja>();
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.UnosNovca;
            lZahtjev.NoviObjekat = new VrstaPlacanja();
            lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            lZahtjev.NoviObjekat.Oznaka = placanje;
            lZahtjev.NoviObjekat.Iznos = iznos;
            return PostZahtjev(lZahtjev, "UnosNovca");
        }

        /// <summary>
        /// Registruje izvađenje novčanog iznosa u novčanici.
        /// </summary>
        /// <param name="placanje">Podatak o tipu plaćanja, gotovina, virman, kartica.</param>
        /// <param name="iznos">U koliko treba smanjiti trenutni podatak, u trenutku poziva.</param>
        /// <returns>Vraća status urđaja</returns>
        public KasaOdgovor PovratNovca(VrstePlacanja placanje, double iznos)
        {
            // Built like UnosNovca but with request kind PovrationNovca and the PovratNovca
            // endpoint.
            NoviZahtjev<VrstaPlacanja> lZahtjev = new NoviZahtjev<VrstaPlacanja>();
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.PovrationNovca;
            lZahtjev.NoviObjekat = new VrstaPlacanja();
            lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            lZahtjev.NoviObjekat.Oznaka = placanje;
            lZahtjev.NoviObjekat.Iznos = iznos;
            return PostZahtjev(lZahtjev, "PovratNovca");
        }

        /// <summary>
        /// Mijenja režim prodaje sa mogućnosti stavka po stavka ili odjednom.
        /// </summary>
        /// <param name="NoviRezim">Vrsta režima rada u kojem se želi nova kasa</param>
        public void PromijeniRezimProdaje(RezimProdaje NoviRezim)
        {
            // Switching to item-by-item mode gives a new empty _racun, and any other mode clears
            // it, so a bill collected before the switch is discarded either way.
            if (NoviRezim == RezimProdaje.StampaStavkaPoStavka)
            {
                _racun = new Racun();
            }
            else
            {
                _racun = null;
            }
            _rezimprodaje = NoviRezim;
        }

        /// <summary>
        /// Mijenja vrstu komunikacije fiskalnog štampača i servera.
        /// </summary>
        /// <param name="NovaVrsta">Vrsta nove komunigacije</param>
        public void PromijeniVrstuKomunikacije(VrstaKomunikacije NovaVrsta)
        {
            this._komunikacija = NovaVrsta;
        }

        public KasaOdgovor UpisiArtikle(ArtikalList artikli)
        {
            // Sends the whole list in one request; no VrstaZahtjeva is set.
            NoviZahtjev<ArtikalList> lZahtjev = new NoviZahtjev<ArtikalList>();
            lZahtjev.NoviObjekat = artikli;
            lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            return PostZahtjev(lZahtjev, "UpisiArtikle");
        }

        public KasaOdgovor OsnovneInformacije()
        {
            Zahtjev lZahtjev = new Zahtjev();
            lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.OsnovneInformacije;
            return PostZahtjev(lZahtjev, "OsnovneInformacije");
        }

        public KasaOdgovor UpisiNaDisplej(RacunStavka stavka)
        {
            // Posts the item itself as the request body, with no Zahtjev wrapper or request
            // number.
            return PostZahtjev(stavka, "UpisiNaDisplej");
        }

        public KasaOdgovor CitajDatumVrijeme()
        {
            Zahtjev lZahtjev = new Zahtjev();
            lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.UnosStavkePoStavkuNaFiskalniRacun;
            // The endpoint path is CitajDatumIVrijeme, unlike the method name.
            return PostZahtjev(lZahtjev, "CitajDatumIVrijeme");
        }

        public double IznosRacuna()
        {
            double lIznos = 0;
            string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
            // The body is a serialized 0.0 that carries no input; a missing reply also returns 0.
            string SerializedString = XmlUpload.SerializeObject(lIznos, typeof(double));
            XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/IznosRacuna", SerializedString);
            if (lDoc != null)
                lIznos = (double)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(double));
            return lIznos;
        }

        public long BrojArtikala()
        {
            return CitajBroj("BrojArtikala");
        }

        public long MaxBrojStavkiPoRacunu()
        {
            return CitajBroj("MaxBrojStavkiPoRacunu");
        }

        private long CitajBroj(string address)
        {
            // Shared by BrojArtikala and MaxBrojStavkiPoRacunu: posts a serialized 0L to the named
            // endpoint and returns the long from the reply, or 0 when none arrives.
            long lBroj = 0;
            string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
            string SerializedString = XmlUpload.SerializeObject(lBroj, typeof(long));
            XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/" + address, SerializedString);
            if (lDoc != null)
                lBroj = (long)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(long));
            return lBroj;
        }

        public long SljedeciPLU(long odBroja)
        {
            long Plu = 0;
            string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
            // Sends odBroja as the body and returns the PLU the server answers, or 0 without a
            // reply.
            string SerializedString = XmlUpload.SerializeObject(odBroja, typeof(long));
            XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/SljedeciPLU", SerializedString);
            if (lDoc != null)
                Plu = (long)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(long)); 
            return Plu;
        }

        public KasaOdgovor ResetujArtikle(double odSifre, double doSifre)
        {
            // Unlike PostZahtjev, a missing reply returns this empty KasaOdgovor, not one marked
            // Greska.
            KasaOdgovor lOdgovor = new KasaOdgovor();
            List<double> list = new List<double>();
            list.Add(odSifre);
            list.Add(doSifre);
            string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
            string SerializedString = XmlUpload.SerializeObject(list, typeof(List<double>));
            XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/ResetujArtikle", SerializedString);
            if (lDoc != null)
                lOdgovor = (KasaOdgovor)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(KasaOdgovor));
            return lOdgovor;
        }

        public Artikal CitajArtikal2(Artikal artikal)
        {
            string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
            // The given article is the query; without a reply the same instance is returned
            // unchanged.
            string SerializedString = XmlUpload.SerializeObject(artikal, typeof(Artikal));
            XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/CitajArtikal2", SerializedString);
            if (lDoc != null)
                artikal=(Artikal)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(Artikal));
            return artikal;
        }

        public ArtikalList ValidirajArtikle(ArtikalList artikli)
        {
            // Returns an empty list, not null, when the server does not answer.
            ArtikalList list=new ArtikalList();
            string serveraddress = "http://" + this._ipadresa + ":" + this._port.ToString();
            string SerializedString = XmlUpload.SerializeObject(artikli, typeof(ArtikalList));
            XmlDocument lDoc = XmlUpload.PostXMLTransaction(serveraddress + "/ValidirajArtikle", SerializedString);
            if (lDoc != null)
                list = (ArtikalList)XmlUpload.DeserializeObject(lDoc.InnerXml, typeof(ArtikalList));
            return list;
        }

        /// <summary>
        /// Funkcija za autorizaciju operatera i inicijalizaciju serverske strane fiskalnog štampača
        /// </summary>
        /// <param name="tringserver">IP adresa servera na kojem je instalirana serverska komponenta fiskalnog servera</param>
        /// <param name="port">Broj porta na kojem se očekuju zahtjevi klijenata</param>
        /// <param name="operater">Šifra operatera</param>
        /// <param name="lozinka">Lozinka operatera</param>
        /// <returns>Vraća odgovor uređaja</returns>
        public KasaOdgovor Inicijalizacija2(string tringserver, int port, int operater, string lozinka)
        {
            Operator oper = new Operator();
            // Address and port are stored before posting, so this request and every later one go
            // to the new server even if the login is refused.
            _ipadresa = tringserver;
            _port = port;
            oper.BrojOperatora = operater;
            oper.Lozinka = lozinka;
            return PostZahtjev(oper,"Inicijalizacija2");
        }

        /// <summary>
        /// Same flow as Inicijalizacija2 but posts to the Inicijalizacija endpoint and returns true
        /// only for VrsteOdgovora.OK.
        /// </summary>
        public bool Inicijalizacija(string tringserver, int port, int operater, string lozinka)
        {
            Operator oper = new Operator();
            _ipadresa = tringserver;
            _port = port;
            oper.BrojOperatora = operater;
            oper.Lozinka = lozinka;
            KasaOdgovor lOdgovor=PostZahtjev(oper,"Inicijalizacija");
            if (lOdgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                    return true;
            }
            else
                return false;
        }

        public KasaOdgovor UpisiNaDisplej2(string linija1, string linija2)
        {

            Zahtjev lZahtjev = new Zahtjev();
            if (this.BrojZahtjeva == "0")
                lZahtjev.BrojZahtjeva = new Random().Next(999999).ToString();
            else
                lZahtjev.BrojZahtjeva = this.BrojZahtjeva;
            lZahtjev.VrstaZahtjeva = VrsteZahtjeva.UpisiNaDisplej;
            // The two display lines are sent as named parameters linija1 and linija2 of a plain
            // Zahtjev, unlike UpisiNaDisplej, which posts a RacunStavka.
            lZahtjev.AddParametar("linija1", linija1);
            lZahtjev.AddParametar("linija2", linija2);
            return PostZahtjev(lZahtjev, "UpisiNaDisplej2");
        }

    }
}
