/*
 * Holds one article record with its code, name, unit of measure, price, tax rate category, group
 * and PLU, behind the COM interface IArtikal and as XML root element "Artikal". The printer driver
 * builds it for each bill item and sends it to or reads it from the fiscal server. Every property
 * is a plain get/set over a private field, with no checks.
 */
using System;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Artikal", IsNullable = false)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Artikal:IArtikal
    {
        public Artikal()
        { 
        }

        private string sifra;
        private string naziv;
        private string jm;
        /// <summary>
        /// Price starts at 0, so an article sent without a price set goes out with price 0.
        /// </summary>
        private double cijena=0;
        /// <summary>
        /// Tax rate category; DodajStavkuRacuna and BrisiStavkuRacuna copy the caller's
        /// VrstePoreskihStopa into it for each bill item.
        /// </summary>
        private VrstePoreskihStopa stopa;
        private int grupa;
        /// <summary>
        /// PLU is stored as a double, while the printer's SljedeciPLU sends and returns it as a
        /// long.
        /// </summary>
        private double plu;

        /// <summary>
        /// Šifra artikla.
        /// </summary>
        public string Sifra
        {
            set { sifra = value; }
            get { return sifra; }
        }
        /// <summary>
        /// Naziv artikla.
        /// </summary>
        public string Naziv
        {
            set { naziv = value; }
            get { return naziv; }
        }
        /// <summary>
        /// Jedinica mjere.
        /// </summary>
        public string JM
        {
            set { jm = value; }
            get { return jm; }
        }
        /// <summary>
        /// Cijena artikla.
        /// </summary>
        public double Cijena
        {
            set { cijena = value; }
            get { return cijena; }
        }
        /// <summary>
        /// Indeks porezne stope.
        /// </summary>
        public VrstePoreskihStopa Stopa
        {
            set { stopa = value; }
            get { return stopa; }
        }
        /// <summary>
        /// Grupa artikla
        /// </summary>
        public int Grupa
        {
            set { grupa = value; }
            get { return grupa; }
        }
        /// <summary>
        /// PLU number of article
        /// </summary>
        public double PLU
        {
            set { plu = value; }
            get { return plu; }
        }

    }
}
