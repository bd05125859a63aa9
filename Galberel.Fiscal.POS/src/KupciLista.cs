using System;
using System.Collections.Generic;
using Galberel.Fiscal.Driver;

namespace Galberel.Fiscal.POS
{
    /// <summary>
    /// Lista klijenata koja se čuva u datoteci klijenti.dat.
    /// </summary>
    [Serializable]
    public class KupciLista
    {
        private List<Kupac> kupci = new List<Kupac>();

        public List<Kupac> Kupci
        {
            get { return kupci; }
        }
    }
}
