/*
 * Same role as BaseAclInfo, but holds an ordered list of binary security descriptors, each copied
 * on entry. Their SDDL forms, limited to the chosen sections, are joined in list order, optionally
 * prefixed with the account/domain id, and the ordinal hash of that string is fixed in the
 * constructor. Callers get the descriptors back in the same order, either as separate HGlobal
 * blocks or as managed copies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Common;

namespace SCMLib.StaticReports
{
    public class BaseAclInfo2 : IBaseAclInfo
    {
        private readonly AccessControlSections _acSections;
        private readonly string _accountDomainId;
        private readonly List<byte[]> _fullBinarySd = new List<byte[]>();
        private readonly ConfRepACLType _aclType;
        private readonly int _hash;
        /// <summary>
        /// Ctor for User's Base ACL. Not strings are required for storing user permissions.
        /// </summary>
        /// <param name="aclType">ACL type</param>
        /// <param name="accountDomainId">Concatenation of account domain's SID and user account</param>
        /// <param name="fullBinarySd">Full binary SD from which base ACL will be taken</param>
        /// <param name="acs">Comma separated AD, Audit, Owner, Group groups to possibly lower object size</param>
        public BaseAclInfo2(ConfRepACLType aclType, string accountDomainId, IList<byte[]> fullBinarySd, AccessControlSections acs)
        {
            _aclType = aclType;
            _acSections = acs;
            _accountDomainId = accountDomainId;
            // Each array is copied separately, so neither the caller's list nor its arrays can
            // later change the stored descriptors; an empty list yields an empty SDDL part and a
            // Size that counts only the id.
            foreach (var sd in fullBinarySd)
            {
                var copy = new byte[sd.Length];
                Array.Copy(sd, copy, copy.Length);
                _fullBinarySd.Add(copy);
            }
            // The hash depends on list order, because BaseAclString joins the descriptors in that
            // order.
            _hash = StringComparer.Ordinal.GetHashCode(BaseAclString);
        }

        internal IList<IntPtr> CopyBinarySd()
        {
            var result = new List<IntPtr>();
            foreach (var sd in _fullBinarySd)
            {
                // Each pointer in the result is a separate block that the caller owns and must
                // free with Marshal.FreeHGlobal.
                IntPtr buf = Marshal.AllocHGlobal(sd.Length);
                Marshal.Copy(sd, 0, buf, sd.Length);
                result.Add(buf);
            }
            return result;
        }

        internal IList<byte[]> GetBinarySd()
        {
            var result = new List<byte[]>();
            foreach (var sd in _fullBinarySd)
            {
                var element = new byte[sd.Length];
                Array.Copy(sd, element, sd.Length);
                result.Add(element);
            }

            return result;
        }

        public string BaseAclString
        {
            get
            {
                // The fragments are joined with no separator, so fragments "O:BA" and "G:SY" give
                // "O:BAG:SY", and swapping the list order gives a different string and hash.
                var tmp = string.Empty;
                foreach (var sd in _fullBinarySd)
                {
                    var fullsd = new RawSecurityDescriptor(sd, 0);
                    tmp += fullsd.GetSddlForm(_acSections);
                }
                if (_accountDomainId != null)
                    tmp = Funcs.Formatter("{0}{1}", _accountDomainId, tmp);
                return tmp;
            }
        }

        public int Size
        {
            get
            {
                var result = 0;
                foreach (var sd in _fullBinarySd)
                {
                    result += sd.Length;
                }

                if (_accountDomainId != null)
                    result += 2 * _accountDomainId.Length;
                return result;
            }
        }

        public int AclStringHash => _hash;

        public ConfRepACLType AclType => _aclType;
    }
}
