/*
 * The base for property details. It adds a Name, which is written as a child element rather than
 * an attribute.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models.Details
{
    public class PropertyItem : DetailItem
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
