/*
 * Wraps a List of Artikal for COM and XML use, serialized as root "ListaArtikala" with the items
 * under "Artikli". The constructor creates the list, so it is never null.
 */
using System;
using System.Collections.Generic;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver.Lists
{
    [System.Serializable]
    [ClassInterface(ClassInterfaceType.None)]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ListaArtikala", IsNullable = false)]
    public class ArtikalList : IArtikalList
    {
        public ArtikalList()
        {
            list = new List<Artikal>();
        }

        private List<Artikal > list;

 
        /// <summary>
        /// Get-only is enough for XmlSerializer, which fills an existing list.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute("Artikli")]
        [ComVisible(false)]
        public List<Artikal> Artikli
        {
            get { return list; }
        }

        public void Dodaj(Artikal artikal)
        {
            this.list.Add(artikal); 
        }

        /// <summary>
        /// Brisi and artikal throw ArgumentOutOfRangeException when pozicija is outside 0 to Ukupno
        /// minus 1.
        /// </summary>
        public void Brisi(int pozicija)
        {
            this.list.RemoveAt(pozicija);
        }

        public int Ukupno
        {
            get { return this.list.Count; }
        }

        public Artikal artikal(int pozicija)
        {
            return this.list[pozicija]; 
        }
    }
}
