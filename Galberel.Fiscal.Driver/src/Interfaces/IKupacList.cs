using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface za komunikaciju sa COM objektom klase KupacList
	/// </summary>
	[ComVisible(true)]
	[Guid("97FA0D86-D446-4304-B6E7-1C2834BD2D72")]
	public interface IKupacList
	{
		/// <summary>
		/// Metod dodaje objekat tipa Kupac u listu
		/// </summary>
		void Dodaj(Kupac kupac);

		/// <summary>
		/// Metod brise kupca sa pozicije definisane parametrom
		/// </summary>
		void Brisi(int pozicija);

		/// <summary>
		/// Ukupan broj Kupaca u listi
		/// </summary>
		int Ukupno { get;}

		/// <summary>
		/// Metod vraca kupca na poziciji definisanoj parametrom
		/// </summary>
		Kupac kupac(int pozicija);
	}
}
