/*
 * A security principal that also holds a collection of member principals.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class ConfRepGroupSecurityPrincipal : ConfRepSecurityPrincipal
    {
        /// <summary>
        /// Created once per instance and never replaced; callers change its contents through
        /// Members, which has no setter.
        /// </summary>
        readonly ICollection<ConfRepSecurityPrincipal> members = new Collection<ConfRepSecurityPrincipal>();
        public ConfRepGroupSecurityPrincipal(): base()
        {
        }

        public ICollection<ConfRepSecurityPrincipal> Members { get { return members; } }

    }
}
