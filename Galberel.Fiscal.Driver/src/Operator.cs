/*
 * Identifies the operator for a device command by a numeric operator number, a password and a
 * display name. These are plain properties serialized under the root element Operator, and nothing
 * is validated, so zero and null are stored as given.
 */
using System;
using Galberel.Fiscal.Driver.Interfaces;
using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Operator", IsNullable = false)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Operator : IOperator
    {
        public Operator()
        {
        }

        private int brojOperatora;
        private string lozinka;
        private string naziv;

        public int BrojOperatora
        {
            get { return brojOperatora; }
            set { brojOperatora = value; }
        }

        public string Lozinka
        {
            get { return lozinka; }
            set { lozinka = value; }
        }

        public string Naziv
        {
            get { return naziv; }
            set { naziv = value; }
        }
    }
}
