/*
 * A property detail with one value. The bare XmlAttribute uses the property name, so the attribute
 * is called Value.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models.Details
{
    public class PropertyValue : PropertyItem
    {
        private string _value;

        [XmlAttribute]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
