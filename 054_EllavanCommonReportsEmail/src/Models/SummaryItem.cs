/*
 * One summary row holding a change type and its count, both serialized as XML attributes.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models
{
    public class SummaryItem
    {
        [XmlAttribute]
        public string ChangeType { get; set; }
        [XmlAttribute]
        public int Count { get; set; }
    }
}
