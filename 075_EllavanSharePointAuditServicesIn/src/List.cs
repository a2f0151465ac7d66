/*
 * Serializable list description adding its URL, image URL, template type, item count and a
 * throttling flag to the inherited Id and DisplayName.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class List : ServerObject
    {
        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }

        [DataMember]
        public ListTemplateType TemplateType { get; set; }

        [DataMember]
        public int ItemCount { get; set; }

        [DataMember]
        public bool IsThrottled { get; set; }
    }
}
