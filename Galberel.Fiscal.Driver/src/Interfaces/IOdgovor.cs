using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface kojim se ostvaruje komunikacija sa objektom tipa Odgovor koji predstavlja rezultat metode (COM)
	/// </summary>
	[ComVisible(true)]
	[Guid("6ABE306B-0230-4d9e-92A4-28C7B1091FA1")]
	public interface IOdgovor
	{
		/// <summary>
		/// Naziv odgovora metoda driverske klase koji se koristi za komunikaciju sa APl-em kase
		/// </summary>
		string Naziv { get; set; }

		/// <summary>
		/// Odgovor metoda koji se koristi za komunikaciju sa APl-em kase
		/// </summary>
		object Vrijednost { get; set; }
	}
}
