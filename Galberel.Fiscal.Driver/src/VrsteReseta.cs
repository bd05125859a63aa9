using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
	/// <summary>
	/// Vrste resetova koji se koriste pozivom metode ResetujPrinter
	/// </summary>
	[ComVisibleAttribute(true), GuidAttribute("762EA791-EC46-4299-A9DC-938F73BD3D6F")]
	public enum VrsteReseta
	{
		/// <summary>
		/// Predstavlja reset cjelokupnog sadrzaja operativne memorije fiskalne kase (memorijsko polje od 1 do 5)
		/// </summary>
		[XmlEnum("C")]
		C_Brisanje_cjelokupnog_sadrzaja_operativne_memorije,
		
		/// <summary>
		/// Predstavlja reset podataka o ostvarenom prometu u operativnoj memoriji fiskalne kase (memorijsko polje 3)
		/// </summary>
		[XmlEnum("P")]
		P_Brisanje_podataka_o_ostvarenom_prometu_u_operativnoj_memoriji,
		
		/// <summary>
		/// Predstavlja reset podataka koji se pisu u bazi podataka artikala u operativnoj memoriji fiskalne kase (memorijsko polje 4)
		/// </summary>
		[XmlEnum("B")]
		B_Brisanje_baze_artikala_u_operativnoj_memoriji,
		
		/// <summary>
		/// Predstavlja reset deblokade softvera za operacije nad artiklima (memorijsko polje 1)
		/// </summary>
		[XmlEnum("D")]
		D_Reset_deblokade_softvera
	}
}
