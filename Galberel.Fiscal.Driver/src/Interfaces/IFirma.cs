/*
 * Holds company data: name, outlet name, address, JIB and PDV, as plain string properties that are
 * null until set.
 */
namespace Galberel.Fiscal.Driver.Interfaces
{
    public class IFirma
    {
        public IFirma()
        {

        }
        private string naziv;
        private string nazivObjekta;
        private string adresa;
        /// <summary>
        /// JIB and PDV are kept as strings, so no format or length is checked.
        /// </summary>
        private string jib;
        private string pdv;

        public string Naziv
        {
            get { return naziv; }
            set { naziv = value; }
        }

        public string NazivObjekta
        {
            get { return nazivObjekta; }
            set { nazivObjekta = value; }
        }

        public string Adresa
        {
            get { return adresa; }
            set { adresa = value; }
        }

        public string JIB
        {
            get { return jib; }
            set { jib = value; }
        }

        public string PDV
        {
            get { return pdv; }
            set { pdv = value; }
        }
    }
}
