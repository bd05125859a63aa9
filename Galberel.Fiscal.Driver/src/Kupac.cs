/*
 * Carries a buyer's identity and address as plain text for a receipt, serialized under the root
 * element Kupac and exposed to COM. Each property is a direct get/set over its field, so null and
 * strings of any length are stored as given.
 */
using System;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Kupac", IsNullable = false)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Kupac : IKupac
    {
        public Kupac()
        {
        }

        private string idbroj;
        private string pdvbroj;
        private string naziv;
        private string adresa;
        private string postanskiBroj;
        private string grad;

        /// <summary>
        /// Identifikacioni broj kupca (13 znakova).
        /// </summary>
        public string IDbroj
        {
            // The 13-character length is not checked here; any string, including null, is kept.
            get { return idbroj; }
            set { idbroj = value; }
        }

        public string PDVbroj
        {
            get { return pdvbroj; }
            set { pdvbroj = value; }
        }

        public string Naziv
        {
            get { return naziv; }
            set { naziv = value; }
        }

        public string Adresa
        {
            get { return adresa; }
            set { adresa = value; }
        }

        public string PostanskiBroj
        {
            get { return postanskiBroj; }
            set { postanskiBroj = value; }
        }

        public string Grad
        {
            get { return grad; }
            set { grad = value; }
        }
    }
}
