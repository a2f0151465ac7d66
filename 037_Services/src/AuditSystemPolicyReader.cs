using System;
using System.Runtime.InteropServices;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// Reads this machine's advanced audit policy for the Logon subcategory (advapi32
/// AuditQuerySystemPolicy); a remote computer's policy is read through the Executor running there.
/// </summary>
internal sealed class AuditSystemPolicyReader : ILocalComponentReader<AuditPolicy>
{
    /// <summary>
    /// The Logon subcategory of the Logon/Logoff audit category.
    /// </summary>
    private static readonly Guid LogonSubcategory = new Guid("0cce9215-69ae-11d9-bed3-505054503030");

    public AuditPolicy[] GetComponents()
    {
        Logger.Debug("Reading the logon audit policy...");
        AuditPolicyMarshaler buffer;
        Utils.ThrowForLastWin32Error(AuditNative.AuditQuerySystemPolicy(new[] { LogonSubcategory }, 1, out buffer), "Cannot read the audit policy");
        using (buffer)
        {
            var entry = (AuditPolicyEntry)Marshal.PtrToStructure(buffer.DangerousGetHandle(), typeof(AuditPolicyEntry));
            return new[] { new AuditPolicy { Logon = entry.Option } };
        }
    }

    /// <summary>
    /// Owns the buffer AuditQuerySystemPolicy allocates and gives it back through AuditFree.
    /// </summary>
    internal sealed class AuditPolicyMarshaler : SafeHandleZeroOrMinusOneIsInvalid
    {
        public AuditPolicyMarshaler()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            AuditNative.AuditFree(handle);
            return true;
        }
    }
}
