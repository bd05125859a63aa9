using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Predstavlja interfejs koji omogucava direktnu komunikaciju sa COM objektom objektom tipa Greska.cs
	/// </summary>
	/// <seealso cref="Galberel.Fiscal.Driver.Greska"/>
	[ComVisible(true)]
	[Guid("9DB89E01-6E2F-444d-8F79-1D0998D23E56")]
	public interface IGreska
	{
		/// <summary>
		/// Broj greske
		/// </summary>
		int Broj { get; set; }

		/// <summary>
		/// Opis greske
		/// </summary>
		string Opis { get; set; }
	}
}
