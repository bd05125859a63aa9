using System;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Interfaces
{
	/// <summary>
	/// Interface za komunikaciju sa objektom tipa PoreskaStopa
	/// </summary>
	[ComVisible(true)]
	[Guid("DF714CB2-42A9-455e-B12B-B151601ADF54")]
	public interface IPoreskaStopa
	{
		/// <summary>
		/// Predstavlja stopu poreza na promet u fiskalnoj kasi
		/// </summary>
		VrstePoreskihStopa Vrsta { get; set;}

		/// <summary>
		/// Predstavlja poresku stopu u fiskalnoj kasi
		/// </summary>
		double Stopa { get; set;}
	}
}
