/*
 * Describes a request to the fiscal server: a request number, a request kind and ordered
 * name/value parameters. It is serialized under Zahtjev, with each parameter written as a
 * Parametar element inside Parametri. NoviZahtjev<T> adds one typed payload object to the same
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    /// <summary>
    /// Zahtjev koji se šalje fiskalnom serveru: broj i vrsta zahtjeva s parametrima (naziv, vrijednost).
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Zahtjev", IsNullable = false)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Zahtjev
    {
        public Zahtjev()
        {
            // Parametri has no setter, so the list must exist before XmlSerializer adds
            // deserialized parameters into it.
            parametri = new List<Odgovor>();
        }

        private string brojZahtjeva;
        private VrsteZahtjeva vrstaZahtjeva;
        private List<Odgovor> parametri;

        public string BrojZahtjeva
        {
            get { return brojZahtjeva; }
            set { brojZahtjeva = value; }
        }

        public VrsteZahtjeva VrstaZahtjeva
        {
            get { return vrstaZahtjeva; }
            set { vrstaZahtjeva = value; }
        }

        [System.Xml.Serialization.XmlArrayAttribute("Parametri")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Parametar")]
        public List<Odgovor> Parametri
        {
            get { return parametri; }
        }

        /// <summary>
        /// Parameters keep their insertion order and are stored as strings. The same name may be
        /// added more than once.
        /// </summary>
        public void AddParametar(string naziv, string vrijednost)
        {
            Odgovor parametar = new Odgovor();
            parametar.Naziv = naziv;
            parametar.Vrijednost = vrijednost;
            parametri.Add(parametar);
        }
    }

    /// <summary>
    /// Zahtjev koji nosi novi objekat (artikal, račun, stavku, kupca, plaćanje).
    /// </summary>
    [System.Serializable]
    public class NoviZahtjev<T> : Zahtjev
    {
        private T noviObjekat;

        public T NoviObjekat
        {
            get { return noviObjekat; }
            set { noviObjekat = value; }
        }
    }
}
