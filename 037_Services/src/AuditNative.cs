/*
 * Declares the advapi32 imports for reading the system audit policy of the given subcategory GUIDs
 * and for releasing the buffer that the query returns.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.ALE.Services.Network;

internal static class AuditNative
{
    [DllImport("advapi32.dll", EntryPoint = "AuditQuerySystemPolicy", SetLastError = true)]
    public static extern bool AuditQuerySystemPolicy(Guid[] subCategoryGuids, int policyCount, out AuditSystemPolicyReader.AuditPolicyMarshaler auditPolicy);

    [DllImport("advapi32.dll", EntryPoint = "AuditFree")]
    public static extern void AuditFree(IntPtr buffer);
}
