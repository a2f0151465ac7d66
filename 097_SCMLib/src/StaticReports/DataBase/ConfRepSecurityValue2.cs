using System.Collections.Generic;
using System.Linq;
using SCMLib.StateInTime.StateInTimeUpload;

namespace SCMLib.StaticReports.DataBase
{
    /// <summary>
    /// An object's ACL as it goes to the configuration database: the ACL itself (shared by every
    /// object that has the same one), whether it is inherited, and its entries.
    /// </summary>
    public class ConfRepSecurityValue2 : IConfRepSecurityValue2
    {
        private readonly IBaseAclInfo baseAcl;
        private readonly bool inherited;
        private readonly List<IConfRepSecurityEntry> securityEntries;

        public ConfRepSecurityValue2(IBaseAclInfo baseAcl, bool inherited, IEnumerable<IConfRepSecurityEntry> securityEntries)
        {
            this.baseAcl = baseAcl;
            this.inherited = inherited;
            this.securityEntries = securityEntries == null ? new List<IConfRepSecurityEntry>() : securityEntries.ToList();
        }

        public IBaseAclInfo BaseACL { get { return baseAcl; } }

        public bool Inherited { get { return inherited; } }

        public IEnumerable<IConfRepSecurityEntry> SecurityEntries { get { return securityEntries; } }

        /// <summary>
        /// A rough byte estimate like the object's: two bytes a character of the ACL text and the
        /// SID, flag and type of each entry.
        /// </summary>
        public int Size
        {
            get
            {
                int size = baseAcl != null && baseAcl.BaseAclString != null ? 2 * baseAcl.BaseAclString.Length : 0;
                foreach (var entry in securityEntries)
                {
                    size += 8;
                    if (entry.SecurityPrincipal != null && entry.SecurityPrincipal.SID != null)
                        size += entry.SecurityPrincipal.SID.BinaryLength;
                }
                return size;
            }
        }
    }
}
