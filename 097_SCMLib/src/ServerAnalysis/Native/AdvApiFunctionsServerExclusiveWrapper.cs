/*
 * Decorates another IAdvApiFunctions so that account lookups and opening a policy run while
 * holding a context lock keyed by the target server. Calls aimed at the same server are then
 * serialized with any other code that shares the same lock instance. The remaining methods take an
 * existing handle, SID pointer or buffer, and they are forwarded without locking. The three locked
 * methods copy their ref and out arguments into locals, run the call under the lock, and write the
 * results back afterwards.
 */
using System;
using System.Text;
using SCMLib.StateInTime.Library.Common.ContextLock;

namespace SCMLib.ServerAnalysis.Native
{
    public class AdvApiFunctionsServerExclusiveWrapper : IAdvApiFunctions
    {
        /// <summary>
        /// Both arguments are required. A null for either fails here rather than on the first call.
        /// </summary>
        public AdvApiFunctionsServerExclusiveWrapper(IAdvApiFunctions target, IContextLock<string> contextLock)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (contextLock == null)
            {
                throw new ArgumentNullException("contextLock");
            }
            _target = target;
            _contextLock = contextLock;
        }

        public IntPtr GetSidSubAuthority(IntPtr pSid, Int32 nSubAuthority)
        {
            return _target.GetSidSubAuthority(pSid, nSubAuthority);
        }

        public IntPtr GetSidSubAuthorityCount(IntPtr pSid)
        {
            return _target.GetSidSubAuthorityCount(pSid);
        }

        public uint LsaClose(IntPtr objectHandle)
        {
            return _target.LsaClose(objectHandle);
        }

        public uint LsaEnumerateAccountRights(IntPtr policyHandle, IntPtr accountSid, out IntPtr userRights, out int countOfRights)
        {
            return _target.LsaEnumerateAccountRights(policyHandle, accountSid, out userRights, out countOfRights);
        }

        public uint LsaFreeMemory(IntPtr buffer)
        {
            return _target.LsaFreeMemory(buffer);
        }

        public int LsaNtStatusToWinError(uint status)
        {
            return _target.LsaNtStatusToWinError(status);
        }

        public uint LsaQueryInformationPolicy(IntPtr policyHandle, POLICY_INFORMATION_CLASS informationClass, out IntPtr buffer)
        {
            return _target.LsaQueryInformationPolicy(policyHandle, informationClass, out buffer);
        }

        /// <summary>
        /// The lock key is the server name lower-cased, or the local machine name when the server
        /// is null. So "SRV01" and "srv01" share one key, and a null name locks the same key as the
        /// explicit local name. The AutoContextLock is disposed even if action throws, and the
        /// result is returned only after the lock is released.
        /// </summary>
        private T RunExclusively<T>(Func<T> action, string server)
        {
            T result = default(T);
            using (new AutoContextLock<string>((server ?? Environment.MachineName).ToLower(), _contextLock))
            {
                T tempResult = action();
                result = tempResult;
            }
            return result;
        }

        public bool LookupAccountSid(string lpSystemName, byte[] lpSid,
            StringBuilder lpName, ref uint cchName, StringBuilder lpReferencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse)
        {
            // A lambda cannot capture ref or out parameters, so the in/out sizes go through locals
            // that are written back once the locked call finishes.
            uint nameLength = cchName;
            uint domainNameLength = cchReferencedDomainName;
            SID_NAME_USE sidUse = default(SID_NAME_USE);
            bool result = RunExclusively(
                () => _target.LookupAccountSid(lpSystemName, lpSid, lpName, ref nameLength, lpReferencedDomainName, ref domainNameLength, out sidUse),
                lpSystemName);
            cchName = nameLength;
            cchReferencedDomainName = domainNameLength;
            peUse = sidUse;
            return result;
        }

        public bool LookupAccountName(string systemName, string accountName, byte[] buffer, ref uint bufferSize, StringBuilder referencedDomainName, ref uint referencedDomainNameCount, out SID_NAME_USE sidType)
        {
            // Copying the sizes back after the call keeps the retry-with-required-size pattern
            // working through this wrapper.
            uint size = bufferSize;
            uint domainNameCount = referencedDomainNameCount;
            SID_NAME_USE sidUse = default(SID_NAME_USE);
            bool result = RunExclusively(
                () => _target.LookupAccountName(systemName, accountName, buffer, ref size, referencedDomainName, ref domainNameCount, out sidUse),
                systemName);
            bufferSize = size;
            referencedDomainNameCount = domainNameCount;
            sidType = sidUse;
            return result;
        }

        /// <summary>
        /// Only opening the handle is locked. Later calls using the handle, including LsaClose, run
        /// without the lock.
        /// </summary>
        public uint LsaOpenPolicy(string systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, PolicyObjectAccessRights desiredAccess, ref IntPtr policyHandle)
        {
            LSA_OBJECT_ATTRIBUTES attributes = objectAttributes;
            IntPtr handle = policyHandle;
            uint result = RunExclusively(
                () => _target.LsaOpenPolicy(systemName, ref attributes, desiredAccess, ref handle),
                systemName);
            objectAttributes = attributes;
            policyHandle = handle;
            return result;
        }


        /// <summary>
        /// The wrapped implementation that does the real work.
        /// </summary>
        private readonly IAdvApiFunctions _target;
        /// <summary>
        /// The lock is shared with whoever created it, so serialization covers every wrapper built
        /// with the same instance.
        /// </summary>
        private readonly IContextLock<string> _contextLock;
    }
}
