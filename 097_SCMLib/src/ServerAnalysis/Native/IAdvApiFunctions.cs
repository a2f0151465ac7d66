using SCMLib.StateInTime.Library.Common.ContextLock;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SCMLib.ServerAnalysis.Native
{
    public interface IAdvApiFunctions
    {
        int LsaNtStatusToWinError(uint status);
        bool LookupAccountName(string systemName, string accountName, byte[] buffer, ref uint bufferSize, StringBuilder referencedDomainName, ref uint referencedDomainNameCount, out SID_NAME_USE sidType);
        uint LsaClose(IntPtr objectHandle);
        bool LookupAccountSid(string lpSystemName, byte[] lpSid, StringBuilder lpName, ref uint cchName, StringBuilder lpReferencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse);
        uint LsaFreeMemory(IntPtr buffer);
        uint LsaQueryInformationPolicy(IntPtr policyHandle, POLICY_INFORMATION_CLASS informationClass, out IntPtr buffer);
        IntPtr GetSidSubAuthorityCount(IntPtr pSid);
        uint LsaEnumerateAccountRights(IntPtr policyHandle, IntPtr accountSid, out IntPtr userRights, out int countOfRights);
        uint LsaOpenPolicy(string systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, PolicyObjectAccessRights desiredAccess, ref IntPtr policyHandle);
        IntPtr GetSidSubAuthority(IntPtr pSid, Int32 nSubAuthority);
    }
}
