/*
 * Turns a device reply into a message box for the POS user.
 */
using System.Windows.Forms;
using Galberel.Fiscal.Driver;

namespace Galberel.Fiscal.POS
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Prikazuje korisniku odgovor uređaja: uspjeh, ili prvi odgovor uz grešku.
        /// </summary>
        public static void MessageBoxFromOdgovor(KasaOdgovor odgovor)
        {
            // Any kind other than OK is an error. The first answer, when there is one, supplies
            // the text as "name: value", and later answers are not shown. With no answers, the
            // kind's enum name is shown.
            if (odgovor.VrstaOdgovora == VrsteOdgovora.OK)
            {
                MessageBox.Show("Komanda uspješno izvršena", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (odgovor.Odgovori.Count > 0)
            {
                MessageBox.Show(odgovor.Odgovori[0].Naziv + ": " + odgovor.Odgovori[0].Vrijednost, "GREŠKA",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            else
            {
                MessageBox.Show(odgovor.VrstaOdgovora.ToString(), "GREŠKA", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
    }
}
