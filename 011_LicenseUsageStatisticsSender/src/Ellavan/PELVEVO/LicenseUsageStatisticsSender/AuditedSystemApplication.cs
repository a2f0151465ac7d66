/*
 * Holds a single audited application identifier; XmlSerializer writes it as the bare text of its
 * enclosing element, such as each Application entry in ActiveApplications.
 */
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender
{
    public class AuditedSystemApplication
    {
        [XmlText]
        public string Identificator
        {
            get
            {
                return this._identificator;
            }
            set
            {
                this._identificator = value;
            }
        }

        private string _identificator;
    }
}
