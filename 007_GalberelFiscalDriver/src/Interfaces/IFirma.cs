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
        private string jib;
        private string pdv;

        private string Naziv
        {
            get { return naziv; }
            set { naziv = value; }
        }

        private string NazivObjekta
        {
            get { return nazivObjekta; }
            set { nazivObjekta = value; }
        }

        private string Adresa
        {
            get { return adresa; }
            set { adresa = value; }
        }

        private string JIB
        {
            get { return jib; }
            set { jib = value; }
        }

        private string PDV
        {
            get { return pdv; }
            set { pdv = value; }
        }
    }
}
