using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
	/// <summary>
	/// Specifikuje vrste servisa koji se koriste pozivom metode VrsteServisnogZadataka
	/// </summary>
	[ComVisibleAttribute(true), GuidAttribute("5C5F8B6A-A409-485b-B9A4-6C91CF310513")]
	public enum VrsteServisa
	{
		/// <summary>
		/// Neosnovano zahtijevano servisiranje
		/// </summary>
		N_Neosnovano_zahtijevano_servisiranje,
		
		/// <summary>
		/// Tehnicki pregled
		/// </summary>
		T_Tehnicki_pregled,
		
		/// <summary>
		/// Popravka neispravnosti bez skidanja programske i fiskalne plombe
		/// </summary>
		B_Popravka_neispravnosti_bez_skidanja_programske_i_fiskalne_plombe,
		
		/// <summary>
		/// Popravka neispravnosti sa skidanjem programske plombe
		/// </summary>
		P_Popravka_neispravnosti_sa_skidanjem_programske_plombe,
		
		/// <summary>
		/// Popravka neispravnosti sa skidanjem fiskalne plombe
		/// </summary>
		F_Popravka_neispravnosti_sa_skidanjem_fiskalne_plombe,
		
		/// <summary>
		/// Popravka neispravnosti sa skidanjem programske i fiskalne plombe
		/// </summary>
		O_Popravka_neispravnosti_sa_skidanjem_programske_i_fiskalne_plombe,
		
		/// <summary>
		/// Izmjena sadrzaja programske memorije (koda)
		/// </summary>
		K_Izmjena_sadrzaja_programske_memorije_koda,
		
		/// <summary>
		/// Zamjena fiskalnog modula
		/// </summary>
		M_Zamjena_fiskalnog_modula,
		
		/// <summary>
		/// Izmjena sadrzaja programske memorije i zamjena fiskalnog modula
		/// </summary>
		I_Izmjena_sadrzaja_programske_memorije_i_zamjena_fiskalnog_modula,
	}
}
