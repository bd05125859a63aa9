using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface za komunikaciju sa COM objektom klase ArtikliList
	/// </summary>
	[Guid("DDE19610-5C25-4790-A253-021A45B3F191")]
	[ComVisible(true)]
	public interface IArtikalList
	{
		/// <summary>
		/// Metod dodaje novi artikal u listu artikala
		/// </summary>
		void Dodaj(Artikal artikal);

		/// <summary>
		/// metod brise artikal sa pozicije definisane parametrom
		/// </summary>
		void Brisi(int pozicija);

		/// <summary>
		/// Ukupan broj artikala u listi
		/// </summary>
		int Ukupno { get;}

		/// <summary>
		/// Metod vraca artikal koji je dodat u listu na poziciji definisanoj parametrom
		/// </summary>
		Artikal artikal(int pozicija);
	}
}
