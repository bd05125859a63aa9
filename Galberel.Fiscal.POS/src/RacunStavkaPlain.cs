/*
 * A flat row for the receipt table that Convert turns into a driver RacunStavka with its own new
 * Artikal.
 */
using Galberel.Fiscal.Driver;

namespace Galberel.Fiscal.POS
{
    /// <summary>
    /// Red tabele računa.
    /// </summary>
    public class RacunStavkaPlain
    {
        public string Sifra { get; set; }
        public string Naziv { get; set; }
        public string JM { get; set; }
        public double Cijena { get; set; }
        public double Kolicina { get; set; }
        public double Rabat { get; set; }
        public VrstePoreskihStopa Stopa { get; set; }
        public double Iznos { get; set; }

        /// <summary>
        /// Copies code, name, unit, tax rate and price into the article, and quantity and discount
        /// into the line; Iznos is not carried over. Each call returns new objects.
        /// </summary>
        public RacunStavka Convert()
        {
            RacunStavka stavka = new RacunStavka();
            stavka.artikal = new Artikal();
            stavka.artikal.Sifra = Sifra;
            stavka.artikal.Naziv = Naziv;
            stavka.artikal.JM = JM;
            stavka.artikal.Stopa = Stopa;
            stavka.artikal.Cijena = Cijena;
            stavka.Kolicina = Kolicina;
            stavka.Rabat = Rabat;
            return stavka;
        }
    }
}
