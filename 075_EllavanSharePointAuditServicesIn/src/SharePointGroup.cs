using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    // Do NOT compare returned object references, always subscribe to object per ID comparisons (unless ordinary users are required to matter).
    [DataContract(Name = "Group")]
    public class SharePointGroup : SharePointPrincipal
    {
        /// <summary>
        /// The string id is passed straight through to SharePointPrincipal.
        /// </summary>
        public SharePointGroup(string id)
            : base(id)
        {
        }

        public SharePointGroup(SharePointGroup other)
            : base(other)
        {
        }

        /// <summary>
        /// Cached key selector for lookups such as ToDictionary; it returns the principal's string
        /// Id.
        /// </summary>
        public static Func<SharePointGroup, string> IdSelector
        {
            get
            {
                return idSelector;
            }
        }

        private static readonly Func<SharePointGroup, string> idSelector = (i => i.Id);
    }
}
