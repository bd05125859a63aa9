using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Predstavlja interfejs kojim se omogucava direktan pristup objektu tipa KasaOdgovor.cs koji se dobija kao rezultat rada sa kasom.
	/// </summary>
	[ComVisible(true)]
	[Guid("F9DC291A-EE18-4be2-9BFD-EF0957825BB6")]
	public interface IKasaOdgovor
	{
		/// <summary>
		/// Vrsta odgovora dobijenog od kase
		/// </summary>
		VrsteOdgovora VrstaOdgovora { get; set; }

		/// <summary>
		/// Metod dodaje odgovor koji je rezultat rada metoda nad kasom
		/// </summary>
		[ComVisibleAttribute(false)]
		void DodajOdgovor(Odgovor odgovor);

		/// <summary>
		/// Metod dodaje odgovor koji je rezultat rada metoda nad kasom
		/// </summary>
		[ComVisibleAttribute(false)]
		void DodajOdgovor(string naziv, object vrijednost);

		/// <summary>
		/// Metod brise odgovor sa pozicije definisane parametrom
		/// </summary>
		[ComVisibleAttribute(false)]
		void BrisiOdgovor(int pozicija);

		/// <summary>
		/// Metod vraca objekat tipa Odgovor koji se nalazi na poziciji definisanoj parametrom
		/// </summary>
		Odgovor OdgovorCom(int pozicija);

		/// <summary>
		/// Metod vraca ukupan broj odgovora koji se nalazi u objektu tipa FiskalnaKasaOdgovor
		/// </summary>
		int BrojOdgovora();

        /// <summary>
        /// Metod vraca broj zahtjeva koji je ostvaren nad objektom kase tipa GalberelFiskalniPrinterDriver.
        /// </summary>
        [ComVisibleAttribute(false)]
        string BrojZahtjeva { get; set; }
	}
}
