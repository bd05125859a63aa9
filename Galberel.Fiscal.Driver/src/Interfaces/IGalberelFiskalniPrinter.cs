using System;
using System.Runtime.InteropServices;
using Galberel.Fiscal.Driver.Lists;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface koji omogucava komunikaciju sa predefinisanim metodima objekta fiskalne kase tipa GalberelFiskalniPrinterDriver (COM)
	/// </summary>
	[Guid("AA199F90-DA04-44af-9484-C08933285F56")]
	[ComVisible(true)]
	public interface IGalberelFiskalniPrinter
	{
        /// <summary>
        /// Metod vraca broj zahtjeva koji je ostvaren nad objektom kase tipa GalberelFiskalniPrinterDriver.
        /// </summary>
        string BrojZahtjeva { get; set; }

        #region KOMUNIKACIJA SA SERVEROM FISKALNE KASE

		#region POCETNE POSTAVKE

		/// <summary>
		/// Ovaj metod vrsi inicijalizaciju driver-a i testira komunikaciju sa serverskim dijelom fiskalne kase. Ova funkcija mora biti pozvana prije pokretanja bilo koje druge funkcije.
        /// </summary>
		KasaOdgovor Inicijalizacija2(string tringserver, int port, int operater, string lozinka);

		/// <summary>
		/// Ovaj metod vrsi inicijalizaciju driver-a i testira komunikaciju sa serverskim dijelom fiskalne kase. Ova funkcija mora biti pozvana prije pokretanja bilo koje druge funkcije.
		/// </summary>
		bool Inicijalizacija(string tringserver, int port, int operater, string lozinka);

		#endregion

		#region PROMJENA VRSTE OPERACIJA NAD KASOM

		/// <summary>
		/// Metod mijenja rezim rada fiskalnog printera
		/// </summary>
		bool PromjeniRezimRada(RezimRada NoviRezim);

        /// <summary>
        /// Ovaj metod promjenjuje rezim rada odnosno promjenjuje da li je fiskalna kasa podesena za Plus ili Minus uplate/isplate
        /// </summary>
        void PromijeniRezimProdaje(RezimProdaje NoviRezim);

        /// <summary>
        /// Ovaj metod mijenja vrstu komunikacije sa kasom
        /// </summary>
        void PromijeniVrstuKomunikacije(VrstaKomunikacije NovaVrsta);

		#endregion

		#endregion

		#region RACUNI

		#region METODI KOJI STAMPAJU RACUNE

		/// <summary>
		/// Metod otvara novi objekat tipa fiskalni racun koji ce se kasnije dodijeliti metodama GalberelFiscalPrinter klase . Ukoliko racun koji je otvoren do sada nije snimljen,
		/// pozivom ove metode se brisu svi unosi na racunu.<br />
		/// Ova metoda treba da se pozove prije svakog ocitavanja trenutne vrijednosti racuna i dodavanja stavki na racun.
		/// </summary>
		KasaOdgovor ZapocniNoviRacun(double brojracuna);

		/// <summary>
		/// Metod otvara novi objekat tipa reklamirani racun. Ova metoda treba da se pozove prije svakog ocitavanja trenutne vrijednosti racuna i dodavanja stavki na reklamirani racun.
		/// </summary>
		KasaOdgovor ZapocniNoviReklamiraniRacun(double brojracuna);

		/// <summary>
		/// Ovaj metod omogucava dodavanje podataka o kupcu na racun
		/// </summary>
		KasaOdgovor DodajKupca(string ibk, string nazivKupca, string adresaKupca, string postanskibroj, string grad);

		/// <summary>
		/// Ovaj metod omogucava dodavanje objekata tipa Stavka na racun
		/// </summary>
		KasaOdgovor DodajStavkuRacuna(string sifraArtikla, string NazivArtikla, string JM, VrstePoreskihStopa porez, double cijena, double kolicina, double rabat);

		/// <summary>
		/// Ovaj metod omogucava dodavanje objekata tipa VrstePlacanja koji se nalazi na racunu<br /><br />
		/// Ovaj metod treba da se pozove prije metode koja stampa racun
		/// </summary>
		KasaOdgovor DodajVrstuPlacanja(VrstePlacanja placanje, double iznos);

		/// <summary>
		/// Ovaj metod omogucava dodavanje objekata tipa Stavka na racun i odmah sprovodi stampanje racuna. Uvijek mora biti zadnja stavka koja ide na racun.<br />
		/// </summary>
		KasaOdgovor DodajStavkuRacunaIPrintaj(RacunStavka stavka);

		/// <summary>
		/// Ovaj metod omogucava brisanje objekata tipa Stavka sa racuna<br /><br />
		/// </summary>
		KasaOdgovor BrisiStavkuRacuna(string sifraArtikla, string NazivArtikla, string JM, VrstePoreskihStopa porez, double cijena, double kolicina, double rabat);

		/// <summary>
		/// Ovaj metod prekida izradu racuna
		/// </summary>
		KasaOdgovor PrekiniRacun();

		/// <summary>
		/// Ovajm metod stampa fiskalni racun. Pozivom ovog metoda zahtjev odnosno objekat tipa Racun se snimaju u memoriju, za razliku od metoda za obradu artikala u kojima 
		/// se prvo objekat tipa Artikal snima u memoriju.<br />
		/// Da bi se izvrsilo stampanja racuna, potrebno je prvo inicijalizovati objekat Racuna pozivom metode <see cref="ZapocniNoviRacun"/> nakon sto se
		/// dodaju stavke na racun. <br /> Da bi se ovaj metod pozvao, potrebno je najprije dodati bar jednu stavku na racun i definisati vrstu placanja.
		/// </summary>
		KasaOdgovor StampatiFiskalniRacun(Racun racun);

		/// <summary>
		/// Ovajm metod stampa reklamirani racun. Da bi se izvrsilo stampanja racuna, potrebno je prvo inicijalizovati objekat 
		/// Racuna pozivom metode ZapocniNoviReklamiraniRacun nakon sto se dodaju stavke na racun.<br />
		/// Da bi se ovaj metod pozvao, potrebno je najprije dodati bar jednu stavku na racun i definisati vrstu placanja.
		/// </summary>
		KasaOdgovor StampatiReklamiraniRacun(Racun racun);

		/// <summary>
		/// Ovajm metod stampa duplikat fiskalnog racuna.
		/// </summary>
		/// <param name="brojRacuna">Broj racuna koji se duplira</param>
		KasaOdgovor StampatiDuplikatFiskalnogRacuna(double brojRacuna);

		/// <summary>
		/// Ovajm metod stampa duplikat reklamiranog racuna.
		/// </summary>
		/// <param name="brojRacuna">Broj racuna koji se duplira</param>
		KasaOdgovor StampatiDuplikatReklamiranogRacuna(double brojRacuna);

		#endregion

		#region METODI KOJI STAMPAJU IZVJESTAJE

		/// <summary>
		/// Ovaj metod stampa presjek stanja na kasi za tekuci dan
		/// </summary>
		KasaOdgovor StampatiPresjekStanja();

		/// <summary>
		/// Ovaj metod odstampava duplikat presjeka stanja
		/// </summary>
		KasaOdgovor StampatiDuplikatPresjekaStanja();

		/// <summary>
		/// Ovaj metod stampa dnevni izvjestaj. Dnevni izvjestaj se moze odstampati samo jednom dnevno
		/// </summary>
		KasaOdgovor StampatiDnevniIzvjestaj();

		/// <summary>
		/// Ovaj metod odstampava duplikat dnevnog izvjestaja
		/// </summary>
		/// <param name="BrojDnevnogIzvjestaja">Broj dnevnog izvjestaja koji se trazi</param>
		KasaOdgovor StampatiDuplikatDnevnogIzvjestaja(int BrojDnevnogIzvjestaja);

		/// <summary>
		/// Ovaj metoda stampa periodicni izvjestaj 
		/// </summary>
		/// <param name="odDatuma">OD datuma</param>
		/// <param name="doDatuma">DO datuma</param>
		KasaOdgovor StampatiPeriodicniIzvjestaj(DateTime odDatuma, DateTime doDatuma);

		/// <summary>
		/// Ovaj metod stampa duplikat periodicnog izvjestaja
		/// </summary>
		KasaOdgovor StampatiDuplikatPeriodicnogIzvjestaja();

		/// <summary>
		/// Ovaj metod stampa nefiskalni dokument
		/// </summary>
		/// <param name="dokument">Sadrzaj dokumenta</param>
		KasaOdgovor StampatiNefiskalniDokument(string dokument);

		#endregion

		#endregion

		#region OPERACIJE SA ARTIKLIMA U MEMORIJI PRINTERA

		/// <summary>
		/// Ovaj metod ocitava artikle u memoriji kase u rangu od "odPLU" do "doPLU" i sa in popunjava objekat tipa "ArtikliList". U svrhu performance, ovaj metod 
		/// je recizirao broj artikala koji se mogu ocitati na 500. U slucaju da je potrebno izci preako 500 artikala, ovaj metod se poziva vise puta u cilju ocitavanja svih artikala
		/// </summary>
		ArtikalList CitajArtikle(double odPLU, double doPLU);

		/// <summary>
		/// Ovaj etod cita jedan artikal iz kase
		/// </summary>
		Artikal CitajArtikal(double PLU);

		/// <summary>
		/// Ovaj metod omogucava snimanje artikala u memoriju printera
		/// </summary>
		KasaOdgovor UpisiArtikle(ArtikalList artikli);

		/// <summary>
		/// Ovaj metod omogucava snimanje artikla u memoriju printera
		/// </summary>
		KasaOdgovor UpisiArtikal(Artikal artikal);

		/// <summary>
		/// Ovaj metod cita artikal iz memorije printera
		/// </summary>
		Artikal CitajArtikal2(Artikal artikal);

		/// <summary>
		/// Ovaj metod vraca objekat ArtikalList za iste artikle koji su prosledjeni kroz parametre. Podaci snimljeni za svaki pojedinacni artikal vraceni
		/// preko metode mogu odstupati od podataka koji se nalaze u listi koja je prosledjena metodi.
		/// </summary>
		ArtikalList ValidirajArtikle(ArtikalList artikli);

		/// <summary>
		/// Metod vraca broj u listi artikala koja je snimljena za PLU na trazenoj adresi
		/// </summary>
		long SljedeciPLU(long odBroja);

		/// <summary>
		/// Ovaj metod brise artikle iz memorije kase u rangu od "odPLU" do "doPLU"
		/// </summary>
		KasaOdgovor ResetujArtikle(double odPLU, double doPLU);

		#endregion

		#region ULAZ IZLAZ SA FISKALNOM KASOM

		/// <summary>
		/// Ovaj metod omogucava unos novca u kasu. U kasu se mogu unesti novcu koji nisu definisani u listi valuta.
		/// </summary>
		/// <param name="placanje">Kod vrste placanja</param>
		/// <param name="iznos">Iznos koji se unosi u kasu</param>
        KasaOdgovor UnosNovca(VrstePlacanja placanje, double iznos);

		/// <summary>
		/// Ovaj metod omogucava povrat novca iz kase.
		/// </summary>
		/// <param name="placanje">Kod vrste placanja</param>
		/// <param name="iznos">Iznos koji se vraca iz kase</param>
        KasaOdgovor PovratNovca(VrstePlacanja placanje, double iznos);

		#endregion

		#region ODLAZAK SA FISKALNOG PRINTERA

		/// <summary>
		/// Ovaj metod prekida sve aktivnosti vezane za KOMUNIKACIJU SA FISKALNIM PRINTEROM nakon cega je fiskalni printer slobodan za koriscenje od druge aplikacije
		/// </summary>
		KasaOdgovor NapustiFiskalniPrinter();

		#endregion

		#region METODI ZA ISCITAVANJE PODATAKA SA KASE

		/// <summary>
		/// Ovaj metod omogucava ucitavanje objekta tipa FiscalAnswer u kojima se nalaze podaci o stanju na kasi. Podaci se najprije ucitavaju sa kase
		/// </summary>
		KasaOdgovor OsnovneInformacije();

		/// <summary>
		/// Ovaj metod vraca broj artikala u kasi
		/// </summary>
		long BrojArtikala();

		/// <summary>
		/// Ovaj metod vraca maksimalan broj stavki po racunu
		/// </summary>
		long MaxBrojStavkiPoRacunu();

		/// <summary>
		/// U odredjenim slucajevima komunikacije napravi blokadu prilikom slanja metoda nad kasom. Ova metoda se koristi  u datom slucaju
		/// </summary>
		KasaOdgovor ResetZahtjevaNaServeru();

		/// <summary>
		/// Ovaj metod ispisuje na displeju kase sto se stavka dodaje na racun
		/// </summary>
		KasaOdgovor UpisiNaDisplej(RacunStavka stavka);

		/// <summary>
		/// Ovaj metod ispisuje na displeju definisani tekst
		/// </summary>
		KasaOdgovor UpisiNaDisplej2(string linija1, string linija2);

		/// <summary>
		/// Ovaj metod cita datum i vrijeme sa kase. Ostali podaci se ne ocitavaju
		/// </summary>
		KasaOdgovor CitajDatumVrijeme();

		/// <summary>
		/// Ovaj metod vraca trenutni iznos racuna. Podatak se visi sa kase
		/// </summary>
		double IznosRacuna();

		#endregion
	}
}
