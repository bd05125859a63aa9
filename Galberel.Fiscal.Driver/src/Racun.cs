/*
 * Models a receipt: ordered line items, payments by kind and amount, an optional buyer, a note, a
 * number and a creation time. Items and payments each have a list property for .NET and XML use,
 * hidden from COM. Add, remove, get-by-position and count methods let COM callers work with them
 * by index. Both lists are created in the constructor, so they are not null unless a caller
 * assigns null through the setters.
 */
using System;
using System.Collections.Generic;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Racun", IsNullable = false)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Racun : IRacun
    {
        public Racun()
        {
            stavke = new List<RacunStavka>();
            placanja = new List<VrstaPlacanja>();
        }

        private List<RacunStavka> stavke;
        private List<VrstaPlacanja> placanja;
        private Kupac kupac;
        /// <summary>
        /// Read from the local clock when the object is constructed; Datum has no setter, so it
        /// keeps that moment.
        /// </summary>
        private DateTime datum = DateTime.Now;
        private string napomena;
        private string brojRacuna;

        [ComVisible(false)]
        public List<RacunStavka> StavkeRacuna
        {
            get { return stavke; }
            set { stavke = value; }
        }

        public void DodajStavkuRacuna(RacunStavka stavka)
        {
            stavke.Add(stavka);
        }

        /// <summary>
        /// RedniBroj is the zero-based position to insert at, from 0 up to the current count, and a
        /// value outside that range makes Insert throw. Items at and after that position move down
        /// by one. Example: with items a, b, c, RedniBroj 1 gives a, new, b, c.
        /// </summary>
        public void DodajStavkuRacuna(int RedniBroj, Artikal artikal, double Kolicina, double Rabat)
        {
            RacunStavka stavka = new RacunStavka();
            stavka.artikal = artikal;
            stavka.Kolicina = Kolicina;
            stavka.Rabat = Rabat;
            stavke.Insert(RedniBroj, stavka);
        }

        public void BrisiStavkuRacuna(int pozicija)
        {
            stavke.RemoveAt(pozicija);
        }

        public RacunStavka StavkaRacuna(int pozicija)
        {
            return stavke[pozicija];
        }

        public int BrojStavkiRacuna()
        {
            return stavke.Count;
        }

        [ComVisible(false)]
        public List<VrstaPlacanja> VrstePlacanja
        {
            get { return placanja; }
            set { placanja = value; }
        }

        public void DodajVrstuPlacanja(VrstePlacanja vrsta, double iznos)
        {
            VrstaPlacanja vp = new VrstaPlacanja();
            vp.Oznaka = vrsta;
            vp.Iznos = iznos;
            placanja.Add(vp);
        }

        public void BrisiVrstuPlacanja(int pozicija)
        {
            placanja.RemoveAt(pozicija);
        }

        public VrstaPlacanja VrstaPlacanja(int pozicija)
        {
            return placanja[pozicija];
        }

        public int BrojVrstaPlacanja()
        {
            return placanja.Count;
        }

        public Kupac Kupac
        {
            get { return kupac; }
            set { kupac = value; }
        }

        public DateTime Datum
        {
            get { return datum; }
        }

        public string Napomena
        {
            get { return napomena; }
            set { napomena = value; }
        }

        public string BrojRacuna
        {
            get { return brojRacuna; }
            set { brojRacuna = value; }
        }
    }
}
