using System;
using System.Windows.Forms;

namespace Galberel.Fiscal.POS
{
    /// <summary>
    /// Glavni prozor: prikazuje jednu po jednu kontrolu (Artikli, Klijenti, Račun).
    /// </summary>
    public class frmMain : Form
    {
        private Control _current;

        public frmMain()
        {
            Text = "Galberel Fiscal POS";
            Width = 1040;
            Height = 720;
            MenuStrip menu = new MenuStrip();
            menu.Items.Add("Artikli", null, delegate { Prikazi(new ucArtikli()); });
            menu.Items.Add("Klijenti", null, delegate { Prikazi(new ucKlijenti()); });
            menu.Items.Add("Račun", null, delegate { Prikazi(new ucRacun()); });
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public Control Current
        {
            get { return _current; }
        }

        public void Prikazi(Control kontrola)
        {
            IGalberelControl staro = _current as IGalberelControl;
            if (staro != null)
            {
                if (!staro.CanClose())
                {
                    kontrola.Dispose();
                    return;
                }
                Controls.Remove(_current);
                staro.Close();
            }
            _current = kontrola;
            if (Type.GetType("Mono.Runtime") != null)
                BezRedaZaUnos(kontrola);
            kontrola.Dock = DockStyle.Fill;
            Controls.Add(kontrola);
            kontrola.BringToFront();
        }

        /// <summary>
        /// Mono's DataGridView throws when the first row is added to an empty bound grid that shows the
        /// new-row line, so under mono the grids go without it; new rows come from the "Novi" buttons.
        /// </summary>
        private static void BezRedaZaUnos(Control kontrola)
        {
            foreach (Control c in kontrola.Controls)
            {
                DataGridView grid = c as DataGridView;
                if (grid != null)
                    grid.AllowUserToAddRows = false;
                BezRedaZaUnos(c);
            }
        }
    }
}
