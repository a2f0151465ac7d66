/*
 * XML-serializable summary holding a list of change-type counts, with each entry written as an
 * Item element.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models
{
    public class Summary
    {
        public Summary()
        {
            Items = new Collection<SummaryItem>();
        }
        [XmlArrayItem(ElementName = "Item")]
        public Collection<SummaryItem> Items { get; set; }
    }
}
