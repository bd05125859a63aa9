using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface za komunikaciju sa objektom tipa VrsteList (COM)
	/// </summary>
	[Guid("1DBAE789-79A5-4302-8FE7-6FE0AB2F8C48")]
	[ComVisible(true)]
	public interface IVrstaPlacanjaList
	{
		/// <summary>
		/// Metod dodaje novu vrstu u listu vrsta placanja
		/// </summary>
		void Dodaj(VrstaPlacanja vrsta);

		/// <summary>
		/// metod brise vrstu sa pozicije definisane parametrom
		/// </summary>
		void Brisi(int pozicija);

		/// <summary>
		/// Ukupan broj vrsta u listi
		/// </summary>
		int Ukupno { get;}

		/// <summary>
		/// Metod vraca vrstu koja je dodata u listu na poziciji definisanoj parametrom
		/// </summary>
		VrstaPlacanja Vrsta(int pozicija);
	}
}
