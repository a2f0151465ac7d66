/*
 * Holds one security descriptor as a private byte copy, together with its ACL type, the sections
 * to render and an optional account domain id. It exposes the descriptor as SDDL text, as a size
 * figure and as raw bytes for native calls. The ordinal hash of the SDDL string is computed once
 * in the constructor, so AclStringHash stays fixed afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using sessioninterfaces.SRSConfigurationReporting;

namespace FSCRLib.StaticReports
{
    public class BaseAclInfo : IBaseAclInfo
    {
        private AccessControlSections _acs;
        private string _accountDomainId;
        private byte[] _binarySd;
        private ConfRepACLType _aclType;
        private int _hashCode;
        /// <summary>
        /// The input array is copied, so later changes made by the caller do not reach this object.
        /// </summary>
        public BaseAclInfo(ConfRepACLType aclType, string accountDomainId, byte[] fullBinarySd, AccessControlSections acs)
        {
            _aclType = aclType;
            _acs = acs;
            _accountDomainId = accountDomainId;

            _binarySd = new byte[fullBinarySd.Length];
            Array.Copy(fullBinarySd, _binarySd, _binarySd.Length);

            _hashCode = StringComparer.Ordinal.GetHashCode(BaseAclString);
        }
        /// <summary>
        /// Copies into a buffer the caller owns. It throws ArgumentException when ptrSize is
        /// smaller than the descriptor, and otherwise writes exactly the descriptor's length.
        /// </summary>
        internal void CopyBinarySd(IntPtr ptr, int ptrSize)
        {
            if (ptrSize < _binarySd.Length)
                throw new ArgumentException(ptrSize.ToString(), "ptrSize");

            Marshal.Copy(_binarySd, 0, ptr, _binarySd.Length);
        }

        /// <summary>
        /// Returns new memory from AllocHGlobal holding the bytes; the caller owns it and must
        /// release it with Marshal.FreeHGlobal.
        /// </summary>
        internal IntPtr CopyBinarySd()
        {
            IntPtr ptr = Marshal.AllocHGlobal(_binarySd.Length);
            Marshal.Copy(_binarySd, 0, ptr, _binarySd.Length);
            return ptr;
        }
        /// <summary>
        /// Pins the stored array itself, not a copy, and the caller must Free the handle.
        /// </summary>
        internal System.Runtime.InteropServices.GCHandle PinBinarySd()
        {
            return GCHandle.Alloc(this._binarySd, GCHandleType.Pinned);
        }
        internal byte[] GetBinarySd()
        {
            byte[] binarySd = new byte[_binarySd.Length];
            Array.Copy(_binarySd, binarySd, _binarySd.Length);
            return binarySd;
        }
        #region IBaseAclInfo Members
        public string BaseAclString
        {
            get
            {
                // Renders only the sections in _acs. When a domain id is present, an owner prefix
                // goes in front, e.g. id X and D:(...) give O:XD:(...).
                string sddl = new RawSecurityDescriptor(_binarySd, 0).GetSddlForm(_acs);
                if (_accountDomainId != null)
                    sddl = String.Format("O:{0}{1}", _accountDomainId, sddl);
                return sddl;
            }
        }
        public int Size
        {
            get
            {
                // Adds two bytes per character of the domain id to the descriptor bytes, e.g. 100
                // bytes and a 10-character id give 120.
                int size = _binarySd.Length;
                if (_accountDomainId != null)
                    size += 2 * _accountDomainId.Length;
                return size;
            }
        }
        public int AclStringHash
        {
            get
            {
                return _hashCode;
            }
        }
        public ConfRepACLType AclType
        {
            get
            {
                return _aclType;
            }
        }
        #endregion
    }
}
