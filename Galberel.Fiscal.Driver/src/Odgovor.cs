/*
 * One name/value pair, used both for server answers in KasaOdgovor and for request parameters in
 * Zahtjev. The value is typed object, so its XML form follows whatever runtime type is stored.
 */
using System;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Odgovor", IsNullable = false)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Odgovor : IOdgovor
    {
        public Odgovor()
        {
        }

        private string naziv;
        private object vrijednost;

        public string Naziv
        {
            get { return naziv; }
            set { naziv = value; }
        }

        public object Vrijednost
        {
            get { return vrijednost; }
            set { vrijednost = value; }
        }
    }
}
