using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface za komunikaciju sa objektom tipa Operator (COM)
	/// </summary>
	[ComVisible(true)]
	[Guid("FD3C05A3-9FC4-4379-8F0A-80D4A04DF5A4")]
	public interface IOperator
	{
		/// <summary>
		/// Broj operatora sa kojim se pristupa na kasu
		/// </summary>
		int BrojOperatora { get; set;}

		/// <summary>
		/// Lozinka kojom operator pristupa na kasu
		/// </summary>
		string Lozinka { get; set;}

		/// <summary>
		/// Naziv operatora
		/// </summary>
		string Naziv { get; set;}
	}
}
