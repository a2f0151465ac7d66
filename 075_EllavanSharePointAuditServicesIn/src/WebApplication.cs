using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// A web application with its alternate URL mappings.
    /// </summary>
    [DataContract]
    public class WebApplication : ServerObject
    {
        /// <summary>
        /// Maximum number of items (SPListItem) per transaction for throttled object model.
        /// </summary>
        [DataMember(IsRequired=true)]
        public uint MaxItemsPerThrottledOperation { get; set; }

        /// <summary>
        /// A HashSet drops duplicate AlternateUrl entries according to that type's equality,
        /// whereas PublicUrls keeps duplicates.
        /// </summary>
        [DataMember(IsRequired = true)]
        public HashSet<AlternateUrl> AlternateUrls { get; private set; }

        /// <summary>
        /// List of public server URLs ("-1" zone). Missing HTTPS schemes are assumed for ':443' server ports.
        /// </summary>
        [DataMember]
        public ICollection<AlternateUrl> PublicUrls { get; private set; }

        /// <summary>
        /// Both collections start empty so callers can add entries without null checks.
        /// </summary>
        public WebApplication()
        {
            AlternateUrls = new HashSet<AlternateUrl>();
            PublicUrls = new Collection<AlternateUrl>();
        }

        #region Evolution

        /// <summary>
        /// Constructors are skipped during deserialization; older payloads without these members
        /// would otherwise leave them null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (AlternateUrls == null)
            {
                AlternateUrls = new HashSet<AlternateUrl>();
            }
            if (PublicUrls == null)
            {
                // User old infrastructure type for backward compatibility.
                PublicUrls = new Collection<AlternateUrl>();
            }
        }

        #endregion Evolution
    }
}
