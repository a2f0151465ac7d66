/*
 * A property detail with an old and a new string, written as OldValue and NewValue attributes.
 * ChangeItem.Details writes it under the PropertyChange element name.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models.Details
{
    public class PropertyChange : PropertyItem
    {
        private string _oldValue;
        private string _newValue;

        [XmlAttribute(AttributeName = "OldValue")]
        public string OldValue
        {
            get { return _oldValue; }
            set { _oldValue = value; }
        }
        
        [XmlAttribute(AttributeName = "NewValue")]
        public string NewValue
        {
            get { return _newValue; }
            set { _newValue = value; }
        }
    }
}
