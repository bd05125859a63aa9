using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Predstavlja dio interfejsa za direktnu komunikaciju sa COM objektima
	/// </summary>
	[ComVisible(true)]
	[Guid("0E0BCB2B-16A9-4952-ACE0-1E7D2E7D3533")]
	public interface IRacunStavka
	{
		/// <summary>
		/// Ova property vraca artikal koji se nalazi na stavci i koristi se prilikom snimanja racuna u memoriju prije direktne komunikacije sa kasom
		/// </summary>
		Artikal artikal { get; set;}

		/// <summary>
		/// Ova property vraca kolicinu robe koja se nalazi na stavci i koristi se prilikom snimanja u memoriju prije direktne primjene metoda kase
		/// </summary>
		double Kolicina { get; set;}

		/// <summary>
		/// Ova property vraca vrijednost rabata koji se nalazi za stavku koji se koristi prilikom snimanja u memoriju prije direktne primjene metoda kase
		/// </summary>
		double Rabat { get; set;}
	}
}
