using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    // Do NOT compare returned object references, always subscribe to object per ID comparisons (unless ordinary users are required to matter).
    [DataContract(Name = "User")]
    public class SharePointUser : SharePointPrincipal
    {
        /// <summary>
        /// The user carries its string id from the base class; equality follows
        /// SharePointPrincipal, not object reference.
        /// </summary>
        public SharePointUser(string id)
            : base(id)
        {
        }

        /// <summary>
        /// Copy constructor; any null handling is left to the base class.
        /// </summary>
        public SharePointUser(SharePointUser other)
            : base(other)
        {
        }
    }
}
