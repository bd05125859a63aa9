/*
 * Starts the POS app with frmMain as its main window, until it closes.
 */
using System;
using System.Windows.Forms;

namespace Galberel.Fiscal.POS
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmMain());
        }
    }
}
