/*
 * Pairs a payment type with an amount. DodajVrstuPlacanja, ZavrsiRacun, UnosNovca and PovratNovca
 * send it as the request object; an amount of 0 closes a collected bill.
 */
using System;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Galberel.Fiscal.Driver
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "VrstaPlacanja", IsNullable = false)]
    [ClassInterface(ClassInterfaceType.None)]
    public class VrstaPlacanja:IVrstaPlacanja
    {
        public VrstaPlacanja()
        { 
        }
        private VrstePlacanja oznaka;
        private double iznos;

        public VrstePlacanja Oznaka
        {
            get { return oznaka; }
            set { oznaka = value; }
        }

        public double Iznos
        {
            get { return iznos; }
            set { iznos = value; }
        }
    }
}
