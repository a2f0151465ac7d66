/*
 * Machine identity whose name and Mac value serialize as XML attributes.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models
{
    public class Workstation
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Mac { get; set; }
    }
}
