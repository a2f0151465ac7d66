/*
 * Holds one or more binary security descriptors with an ACL type, an optional account domain id
 * and the sections to render. It exposes them as an SDDL-based string, a byte size and a hash of
 * that string. The constructor deep-copies the incoming descriptors and computes the hash once.
 * Nothing shown changes the private list afterwards, so the cached hash keeps matching
 * BaseAclString. Callers get the descriptors either as fresh managed copies or as unmanaged
 * HGlobal blocks that they must free.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using System.Security.AccessControl;
using sessioninterfaces.SRSConfigurationReporting;
using FSCRLib.UFunctions;
using FSCRLib.ComputerBrowser32;


namespace FSCRLib.StaticReports
{
    public class BaseAclInfo2 : IBaseAclInfo
    {
        private AccessControlSections m_Sections;
        private String m_AccountDomainId = null;
        private ConfRepACLType m_AclType;
        private List<byte[]> m_FullBinarySd = new List<byte[]>();
        private int m_AclStringHash;

        public BaseAclInfo2(ConfRepACLType aclType, String accountDomainId, IList<byte[]> fullBinarySd, AccessControlSections acs)
        {
            m_AclType = aclType;
            m_Sections = acs;
            m_AccountDomainId = accountDomainId;
            // Each descriptor is cloned, so later changes to the caller's arrays can't alter the
            // stored data or invalidate the cached hash.
            foreach (byte[] sd in fullBinarySd)
            {
                byte[] newSd = new byte[sd.Length];
                Array.Copy(sd, newSd, newSd.Length);
                m_FullBinarySd.Add(newSd);
            }
            // The descriptors are rendered here, so a malformed descriptor makes the
            // RawSecurityDescriptor constructor throw and this instance is never built.
            string stringSd = BaseAclString;
            m_AclStringHash = StringComparer.Ordinal.GetHashCode(stringSd);
        }

        /// <summary>
        /// Returns one HGlobal block per descriptor, in list order; the caller owns them and must
        /// release each with Marshal.FreeHGlobal.
        /// </summary>
        internal IList<IntPtr> CopyBinarySd()
        {
            List<IntPtr> binarySd = new List<IntPtr>();
            foreach (byte[] sd in this.m_FullBinarySd)
            {
                IntPtr copiedValue = Marshal.AllocHGlobal(sd.Length);
                Marshal.Copy(sd, 0, copiedValue, sd.Length);
                binarySd.Add(copiedValue);
            }
            return binarySd;
        }

        /// <summary>
        /// Fresh copies keep callers from modifying the stored descriptors behind the cached hash.
        /// </summary>
        internal IList<byte[]> GetBinarySd()
        {
            List<byte[]> binarySd = new List<byte[]>();
            foreach (byte[] binary in this.m_FullBinarySd)
            {
                byte[] copiedValue = new byte[binary.Length];
                Array.Copy(binary, copiedValue, binary.Length);
                binarySd.Add(copiedValue);
            }
            return binarySd;
        }

        #region IBaseAclInfo
        public String BaseAclString
        {
            get
            {
                string stringSd = string.Empty;
                foreach (byte[] binary in this.m_FullBinarySd)
                {
                    // SDDL forms are joined without a separator and limited to m_Sections; an
                    // empty list yields an empty string.
                    stringSd += (new RawSecurityDescriptor(binary, 0)).GetSddlForm(m_Sections);
                }                
                if (m_AccountDomainId != null)
                {
                    stringSd = Funcs.Formatter("ADO:{0}**SD:{1}", m_AccountDomainId, stringSd);
                }
                return stringSd;
            }
        }

        public int Size
        {
            get
            {
                int size = 0;
                foreach (byte[] sd in this.m_FullBinarySd)
                {
                    size += sd.Length;
                }
                if (m_AccountDomainId != null)
                {
                    // The domain id counts as two bytes per character; for example, descriptors of
                    // 100 and 60 bytes plus a 10-character id give 180.
                    size +=  2 * m_AccountDomainId.Length;
                }
                return size;
            }
        }

        public int AclStringHash
        {
            get 
            { 
                return m_AclStringHash; 
            }
        }

        public ConfRepACLType AclType
        {
            get { return m_AclType; }
        }

        #endregion
    }
}
