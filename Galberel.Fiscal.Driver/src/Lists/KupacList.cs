/*
 * Keeps an ordered collection of Kupac objects for XML (root ListaKupaca, array Kupci). COM-style
 * access is by zero-based position: Dodaj appends, Brisi and kupac take an index, and Ukupno is
 * the current count.
 */
using System;
using System.Collections.Generic;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Lists
{
    [System.Serializable]
    [ClassInterface(ClassInterfaceType.None)]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ListaKupaca", IsNullable = false)]
    public class KupacList : IKupacList
    {
        public KupacList()
        {
            // Created here since Kupci has no setter and the serializer adds into the existing
            // list.
            list = new List<Kupac>();
        }

        private List<Kupac> list;

        [System.Xml.Serialization.XmlArrayAttribute("Kupci")]
        [ComVisible(false)]
        public List<Kupac> Kupci
        {
            get { return list; }
        }

        public void Dodaj(Kupac kupac)
        {
            this.list.Add(kupac);
        }

        public void Brisi(int pozicija)
        {
            this.list.RemoveAt(pozicija);
        }

        public int Ukupno
        {
            get { return this.list.Count; }
        }

        public Kupac kupac(int pozicija)
        {
            return this.list[pozicija];
        }
    }
}
