using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Predstavlja gradjevni blok za komunikaciju sa objektom tipa Racun (COM)
	/// </summary>
	[ComVisible(true)]
	[Guid("BFD5E84D-F1DF-4025-BD0B-7EFE274840F0")]
	public interface IRacun
	{
		/// <summary>
		/// Ovaj metod omogucava pristup stavkama definisanog racuna
		/// </summary>
		[ComVisible(false)]
		List<RacunStavka> StavkeRacuna { get; set; }

		/// <summary>
		/// Ovaj metod dodaje novu stavku na racun
		/// </summary>
		void DodajStavkuRacuna(RacunStavka stavka);

		/// <summary>
		/// Ovaj metod dodaje novu stavku na racun
		/// </summary>
		void DodajStavkuRacuna(int RedniBroj, Artikal artikal, double Kolicina, double Rabat);

		/// <summary>
		/// Ovaj metod brise stavku sa racuna na poziciji definisanoj parametrom
		/// </summary>
		void BrisiStavkuRacuna(int pozicija);

		/// <summary>
		/// Ovaj metod omogucava pristup stavkama definisanog racuna
		/// </summary>
		RacunStavka StavkaRacuna(int pozicija);

		/// <summary>
		/// Ovaj metod vraca broj stavki koje postoje na racunu
		/// </summary>
		int BrojStavkiRacuna();

		/// <summary>
		/// Predstavlja listu vrsta placanja definisanih na racunu preko kojeg se pristupa klasama 
		/// </summary>
		[ComVisible(false)]
		List<VrstaPlacanja> VrstePlacanja { get; set;}

		/// <summary>
		/// Metod dodaje vrstu placanja na racun
		/// </summary>
		void DodajVrstuPlacanja(VrstePlacanja vrsta, double iznos);

		/// <summary>
		/// Metod brise vrstu placanja na racunu sa pozicije definisane parametrom
		/// </summary>
		void BrisiVrstuPlacanja(int pozicija);

		/// <summary>
		/// Metod vraca vrstu placanja na racunu sa pozicije definisane parametrom
		/// </summary>
		VrstaPlacanja VrstaPlacanja(int pozicija);

		/// <summary>
		/// Ovaj metod vraca broj vrsta placanja naveden na racunu
		/// </summary>
		int BrojVrstaPlacanja();
		
		/// <summary>
		/// Podaci kupca kojem se izdaj racun
		/// </summary>
		Kupac Kupac { get; set;}

		/// <summary>
		/// Datum racuna (Datum racuna ne moze biti stariji od zadnjeg dnevnog izvjestaja)
		/// </summary>
		DateTime Datum { get;}

		/// <summary>
		/// Napomena koja se ispisuje na racunu
		/// </summary>
		string Napomena { get; set;}
		
		/// <summary>
		/// Broj racuna koji je ostvaren
		/// </summary>
		string BrojRacuna { get; set; }
		
	}
}
