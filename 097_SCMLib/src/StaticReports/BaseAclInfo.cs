/*
 * Keeps its own copy of one binary security descriptor and renders it as SDDL limited to the
 * chosen sections. If an account/domain id is given, it is put in front of that text. An ordinal
 * hash of the resulting string is computed once, in the constructor. Native callers can have the
 * bytes copied into their own buffer or into a new HGlobal block, or pinned in place; managed
 * callers get a copy of the array.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Common;

namespace SCMLib.StaticReports
{
    public class BaseAclInfo : IBaseAclInfo
    {
        private readonly AccessControlSections _acSections;
        private readonly string _accountDomainId;
        private readonly byte[] _fullBinarySd;
        private readonly ConfRepACLType _aclType;
        private readonly int _hash;
        /// <summary>
        /// Ctor for User's Base ACL. Not strings are required for storing user permissions.
        /// </summary>
        /// <param name="aclType">ACL type</param>
        /// <param name="accountDomainId">Concatenation of account domain's SID and user account</param>
        /// <param name="fullBinarySd">Full binary SD from which base ACL will be taken</param>
        /// <param name="acs">Comma separated AD, Audit, Owner, Group groups to possibly lower object size</param>
        public BaseAclInfo(ConfRepACLType aclType, string accountDomainId, byte[] fullBinarySd, AccessControlSections acs)
        {
            _aclType = aclType;
            _acSections = acs;
            _accountDomainId = accountDomainId;
            // Copying the input means later changes to the caller's array cannot alter the stored
            // descriptor or make it disagree with _hash.
            _fullBinarySd = new byte[fullBinarySd.Length];
            Array.Copy(fullBinarySd, _fullBinarySd, _fullBinarySd.Length);
            // This must come after every field is set, because BaseAclString reads _fullBinarySd,
            // _acSections and _accountDomainId; since it parses the bytes, a descriptor
            // RawSecurityDescriptor cannot parse makes construction throw.
            _hash = StringComparer.Ordinal.GetHashCode(BaseAclString);
        }

        internal void CopyBinarySd(IntPtr buf, int bufsize)
        {
            // The buffer must hold the whole descriptor; a larger buffer is accepted and its bytes
            // past the descriptor are left unchanged.
            if (bufsize < _fullBinarySd.Length)
                throw new ArgumentException(bufsize.ToString(), "bufsize");
            Marshal.Copy(_fullBinarySd, 0, buf, _fullBinarySd.Length);
        }

        internal IntPtr CopyBinarySd()
        {
            // The caller owns the returned block and must release it with Marshal.FreeHGlobal.
            IntPtr buf = Marshal.AllocHGlobal(_fullBinarySd.Length);
            Marshal.Copy(_fullBinarySd, 0, buf, _fullBinarySd.Length);
            return buf;
        }

        internal GCHandle PinBinarySd()
        {
            // The handle pins the internal array itself, not a copy, so writes through its address
            // change this object's descriptor; the caller must Free the handle.
            return GCHandle.Alloc(_fullBinarySd, GCHandleType.Pinned);
        }

        internal byte[] GetBinarySd()
        {
            byte[] result = new byte[_fullBinarySd.Length];
            Array.Copy(_fullBinarySd, result, _fullBinarySd.Length);
            return result;
        }

        public string BaseAclString
        {
            get
            {
                // The descriptor is parsed again on every read; only the hash is cached.
                var fullsd = new RawSecurityDescriptor(_fullBinarySd, 0);
                string tmp = fullsd.GetSddlForm(_acSections);
                if (_accountDomainId != null)
                    tmp = Funcs.Formatter("{0}{1}", _accountDomainId, tmp);
                return tmp;
            }
        }

        public int Size
        {
            get
            {
                var result = _fullBinarySd.Length;
                if (_accountDomainId != null)
                    result += 2 * _accountDomainId.Length;
                return result;
            }
        }

        public int AclStringHash => _hash;

        public ConfRepACLType AclType => _aclType;
    }
}
