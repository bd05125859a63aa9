using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface za komunikaciju sa COM objektom klase Kupac
	/// </summary>
	[ComVisible(true)]
	[Guid("0198FAE7-A2B4-4dbb-86C0-ED5DAF50A458")]
	public interface IKupac
	{
		/// <summary>
		/// ID broj kupca
		/// </summary>
		string IDbroj { get; set; }

		/// <summary>
		/// PDV broj kupca (Ukoliko kupac prima racun na ime preduzeca)
		/// </summary>
		string PDVbroj { get; set; }

		/// <summary>
		/// Naziv kupca
		/// </summary>
		string Naziv { get; set; }

		/// <summary>
		/// Adresa kupca
		/// </summary>
		string Adresa { get; set; }

		/// <summary>
		/// Postanski broj mjesta u kojem kupac zivi ili je sjediste preduzeca
		/// </summary>
		string PostanskiBroj { get; set; }

		/// <summary>
		/// Mjesto u kojem kupac zivi ili je sjediste preduzeca
		/// </summary>
		string Grad { get; set; }
	}
}
