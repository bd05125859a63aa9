/*
 * One receipt line: the article, the quantity and a discount percentage. They are plain properties
 * with no checks or computed totals, serialized under the root element RacunStavka.
 */
using System;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "RacunStavka", IsNullable = false)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class RacunStavka : IRacunStavka
    {
        public RacunStavka()
        {
        }

        private Artikal _artikal;
        private double kolicina;
        private double rabat;

        public Artikal artikal
        {
            get { return _artikal; }
            set { _artikal = value; }
        }

        public double Kolicina
        {
            get { return kolicina; }
            set { kolicina = value; }
        }

        /// <summary>
        /// Rabat u procentima.
        /// </summary>
        public double Rabat
        {
            // Stored as given; nothing here limits it to 0–100 or applies it to a price.
            get { return rabat; }
            set { rabat = value; }
        }
    }
}
