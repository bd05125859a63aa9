/*
 * Holds one fiscal-server reply as a result kind plus an ordered list of name/value answers.
 * Callers build it with the add and remove methods and read it through Odgovori. COM callers, who
 * cannot see that list, use position and count instead. The same class is the XmlSerializer shape
 * of the reply.
 */
using System;
using System.Collections.Generic;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    /// <summary>
    /// Odgovor fiskalnog servera: vrsta odgovora i lista odgovora (naziv, vrijednost).
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "KasaOdgovor", IsNullable = false)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class KasaOdgovor : IKasaOdgovor
    {
        /// <summary>
        /// The list is created here because Odgovori has no setter, and XmlSerializer fills a
        /// get-only collection by adding to the existing instance.
        /// </summary>
        public KasaOdgovor()
        {
            odgovori = new List<Odgovor>();
        }

        /// <summary>
        /// A new reply counts as OK until a caller sets another kind.
        /// </summary>
        private VrsteOdgovora vrstaOdgovora = VrsteOdgovora.OK;
        private List<Odgovor> odgovori;
        private string brojZahtjeva;

        public VrsteOdgovora VrstaOdgovora
        {
            get { return vrstaOdgovora; }
            set { vrstaOdgovora = value; }
        }

        [System.Xml.Serialization.XmlArrayAttribute("Odgovori")]
        [ComVisible(false)]
        public List<Odgovor> Odgovori
        {
            get { return odgovori; }
        }

        [ComVisibleAttribute(false)]
        public string BrojZahtjeva
        {
            get { return brojZahtjeva; }
            set { brojZahtjeva = value; }
        }

        public void DodajOdgovor(Odgovor odgovor)
        {
            odgovori.Add(odgovor);
        }

        public void DodajOdgovor(string naziv, object vrijednost)
        {
            Odgovor odgovor = new Odgovor();
            odgovor.Naziv = naziv;
            odgovor.Vrijednost = vrijednost;
            odgovori.Add(odgovor);
        }

        public void BrisiOdgovor(int pozicija)
        {
            odgovori.RemoveAt(pozicija);
        }

        public Odgovor OdgovorCom(int pozicija)
        {
            return odgovori[pozicija];
        }

        public int BrojOdgovora()
        {
            return odgovori.Count;
        }
    }
}
