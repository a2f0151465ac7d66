using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Information about anonymous access to web site only.
    /// </summary>
    [DataContract]
    public class WebSite : ServerObject
    {
        /// <summary>
        /// Only identity and URLs are carried here; the anonymous-access data belongs to this
        /// web-level type.
        /// </summary>
        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }
    }
}
