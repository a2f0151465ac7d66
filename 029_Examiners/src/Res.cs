using System.Globalization;
using System.Resources;

/// <summary>
/// Texts of the failed-logon examiner, from Res.resx.
/// </summary>
internal static class Res
{
    private static ResourceManager resourceMan;

    private static ResourceManager ResourceManager =>
        resourceMan ?? (resourceMan = new ResourceManager("Ellavan.ALE.Examiners.FailedLogons.Res", typeof(Res).Assembly));

    internal static string IssuesProcesses_FailedLogons_Name =>
        ResourceManager.GetString("IssuesProcesses_FailedLogons_Name", CultureInfo.CurrentUICulture);

    internal static string AuditPolicyAdvisor_EnableLogon_Message =>
        ResourceManager.GetString("AuditPolicyAdvisor_EnableLogon_Message", CultureInfo.CurrentUICulture);
}
