using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Predstavlja objekat direktnog interfejsa za pristup upozoranju.
	/// </summary>
	[ComVisible(true)]
	[Guid("7DD6979B-37E8-489d-9128-F622435D7F79")]
	public interface IUpozorenje
	{
		/// <summary>
		/// Broj upozorenja
		/// </summary>
		int Broj { get; set; }

		/// <summary>
		/// Opis upozorenja
		/// </summary>
		string Opis { get; set; }
	}
}
