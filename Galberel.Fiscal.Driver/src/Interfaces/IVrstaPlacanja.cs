using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface za komunikaciju sa objektom tipa VrstaPlacanja (COM)
	/// </summary>
	[Guid("9DCC6161-AFC9-4767-9371-83930681B1E7")]
	[ComVisible(true)]
	public interface IVrstaPlacanja
	{
		/// <summary>
		/// Oznaka vrste placanja
		/// </summary>
		VrstePlacanja Oznaka { get; set; }

		/// <summary>
		/// Iznos placanja
		/// </summary>
		double Iznos { get; set; }
	}
}
