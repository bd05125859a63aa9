using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
	/// <summary>
	/// Specifikuje vrste poreskih stopa na promet
	/// </summary>
	[ComVisibleAttribute(true), GuidAttribute("E39A26F1-419A-4dfb-94F5-D9FAD2FD4CE9")]
	public enum VrstePoreskihStopa
	{
		/// <summary>
		/// Nulta stopa
		/// </summary>
		[XmlEnum("A")]
		A_Nulta_stopa_za_neregistrirane_obveznike,

		/// <summary>
		/// COM clients get each member's position as its number, so adding or reordering members
		/// shifts them; XML uses only the letter.
		/// </summary>
		[XmlEnum("E")]
		E_Opca_poreska_stopa_PDV,

		[XmlEnum("J")]
		J_Nedefinirana,

		[XmlEnum("K")]
		K_Poreska_stopa_PDV_za_artikle_oslobodjene_PDV,

		[XmlEnum("M")]
		M_Nedefinirana
	}
}
