/*
 * Pairs an access-control-list identifier with a growable list of security entries behind the
 * IConfRepSecurityValue interface.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
    using System;
    using System.Collections.Generic;

    public class ConfRepSecurityValue : IConfRepSecurityValue
    {
        private Guid aclId;

        /// <summary>
        /// Never replaced; callers populate it through the list SecurityEntries returns, as that
        /// property has no setter.
        /// </summary>
        private readonly IList<IConfRepSecurityEntry> securityEntries = new List<IConfRepSecurityEntry>();

        public ConfRepSecurityValue()
        {
        }

        public Guid AclId
        {
            get
            {
                return aclId;
            }

            set
            {
                aclId = value;
            }
        }

        public IList<IConfRepSecurityEntry> SecurityEntries
        {
            get
            {
                return securityEntries;
            }
        }
    }
}
