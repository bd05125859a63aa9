using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface za komunikaciju sa objektima tipa Artikal (COM)
	/// </summary>
	[ComVisible(true)]
	[Guid("0B1A20D7-2338-4dfc-99F4-FE9AB66C0C21")]
	public interface IArtikal
	{
		/// <summary>
		/// Sifra artikla. Ovo polje je obavezno i ne mogu postojati dva artikla istog imena u istom pozivu
		/// </summary>
		string Sifra { get; set; }

		/// <summary>
		/// Grupa artikla
		/// </summary>
		int Grupa { get; set; }

		/// <summary>
		/// PLU broj artikla
		/// </summary>
		double PLU { get; set; }

		/// <summary>
		/// Naziv artikla
		/// </summary>
		string Naziv { get; set; }

		/// <summary>
		/// Jedinica mjere artikla
		/// </summary>
		string JM { get; set; }

		/// <summary>
		/// Cijena artikla
		/// </summary>
		double Cijena { get; set; }

		/// <summary>
		/// Odredjuje poresku stopu koja je dodijeljena artiklu
		/// </summary>
		/// <remarks>
		/// Poreska stopa odredjuje iznos poreza koji se naplacuje na racunu u slucaju da je artikal dodat na racun.
		/// Moguce poreske stope se mogu dobiti uz pomoc objekta kase. Ovaj objekat ne moze promjenit poreske stope
		/// koje su snimljene u kasi
		/// </remarks>
		VrstePoreskihStopa Stopa { get; set; }
	}
}
