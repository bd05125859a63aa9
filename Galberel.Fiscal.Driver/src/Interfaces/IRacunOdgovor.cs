using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Predstavlja dio libarary-ja koji omogucava direktnu COM komunikaciju sa objetom tipa RacunOdgovor.cs koji se salje kao odgovor na komande nad kasom
	/// </summary>
	[ComVisible(true)]
	[Guid("22E47574-D252-42F6-BCD8-BC3818210D55")]
	public interface IRacunOdgovor
	{
		/// <summary>
		/// Broj racuna koji prouzrokuje komanda nad kasom ili broj racuna koji je odstampan na kasi
		/// </summary>
		string BrojRacuna { get; set; }

		/// <summary>
		/// Datum racuna koji prouzrokuje komanda nad kasom ili datum racuna koji je odstampan na kasi
		/// </summary>
		string Datum { get; set; }
		
		/// <summary>
		/// Vrijeme racuna koji prouzrokuje komanda nad kasom ili vrijeme racuna koji je odstampan na kasi
		/// </summary>
		string Vrijeme { get; set; }
	}
}
