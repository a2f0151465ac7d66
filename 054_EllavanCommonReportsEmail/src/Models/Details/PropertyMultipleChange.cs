/*
 * A property detail for a multi-valued property. The added and removed values are single strings,
 * so any list must be joined into one string before it is set.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models.Details
{
    public class PropertyMultipleChange : PropertyItem
    {
        private string _addedValues;
        private string _removedValues;

        [XmlAttribute(AttributeName = "Added")]
        public string AddedValues
        {
            get { return _addedValues; }
            set { _addedValues = value; }
        }

        [XmlAttribute(AttributeName = "Removed")]
        public string RemovedValues
        {
            get { return _removedValues; }
            set { _removedValues = value; }
        }
    }
}
