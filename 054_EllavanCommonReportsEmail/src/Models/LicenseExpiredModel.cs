/*
 * The root of the license-expired email data, written as a Model element holding only Metadata. A
 * new instance has both a Metadata and its License, so neither is null.
 */
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models
{
    [XmlRoot(ElementName = "Model")]
    public class LicenseExpiredModel
    {
        private Metadata _metadata;

        public LicenseExpiredModel()
        {
            Metadata = new Metadata();
        }

        [XmlElement(ElementName = "Metadata")]
        public Metadata Metadata
        {
            get { return _metadata; }
            set { _metadata = value; }
        }
    }
}
