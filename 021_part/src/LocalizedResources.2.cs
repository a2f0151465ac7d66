// The resource tables of these texts were not shipped: each text comes back as its own name, as
// 070's ImageResources; the images as none.
internal sealed partial class LocalizedResources
{
    internal static string ss() { return "ss"; }
    internal static string nx() { return "nx"; }
    internal static string nh() { return "nh"; }
    internal static string mh() { return "mh"; }
    internal static string tq() { return "tq"; }
    internal static string md() { return "md"; }
    internal static string mc() { return "mc"; }
    internal static string sr() { return "sr"; }
    internal static string lu() { return "lu"; }
    internal static string lt() { return "lt"; }
    internal static string mf() { return "mf"; }
    internal static string ts() { return "ts"; }
    internal static string ol() { return "ol"; }
    internal static string qx() { return "qx"; }
    internal static System.Drawing.Image ku() { return null; }
    internal static string UiUseClosestSnapshot { get { return "UiUseClosestSnapshot"; } }
    internal static string UiErrorMessageBox { get { return "UiErrorMessageBox"; } }
    internal static string TitleBarText { get { return "TitleBarText"; } }
    internal static string UiNoSnapshotAvailable { get { return "UiNoSnapshotAvailable"; } }
    internal static string ErrorMessage { get { return "ErrorMessage"; } }
    internal static string lblError { get { return "lblError"; } }
    internal static string SelectDomain { get { return "SelectDomain"; } }
    internal static string UiNoDirectoryEntryFoundForDomain { get { return "UiNoDirectoryEntryFoundForDomain"; } }
    internal static string UiNoSnapshotsForAnyDomain { get { return "UiNoSnapshotsForAnyDomain"; } }
    internal static string RestoreWizardCaption() { return "RestoreWizardCaption"; }
    internal static string mg() { return "mg"; }
    internal static string me() { return "me"; }
    internal static string lx() { return "lx"; }
    internal static string ly() { return "ly"; }
    internal static string lv() { return "lv"; }
    internal static string lw() { return "lw"; }
    internal static string lz() { return "lz"; }
    internal static string ma() { return "ma"; }
    internal static string ls() { return "ls"; }
    internal static string ReadLtsSnapshotProblem() { return "ReadLtsSnapshotProblem"; }
    internal static string Step4COnprogress() { return "Step4COnprogress"; }
    internal static string tg() { return "tg"; }
    internal static string rk() { return "rk"; }
    internal static string tp() { return "tp"; }
    internal static string lf() { return "lf"; }
    internal static string oc() { return "oc"; }
    internal static string oa() { return "oa"; }
    internal static string ob() { return "ob"; }
    internal static string mb() { return "mb"; }
    internal static string tr() { return "tr"; }
    internal static string mj() { return "mj"; }
    internal static string ApplicationName() { return "ApplicationName"; }
    internal static string NewObjectWillBeAddedFormat() { return "NewObjectWillBeAddedFormat"; }
    internal static string ObjectWillBeUpdatedFormat() { return "ObjectWillBeUpdatedFormat"; }
    internal static string ObjectWillBeRestored() { return "ObjectWillBeRestored"; }
    internal static System.Drawing.Icon GetApplicationIcon() { return null; }
    internal static string AuditConfigurationAssistantWasCancelled() { return "AuditConfigurationAssistantWasCancelled"; }
    internal static string AuditConfigurationAssistantNoData() { return "AuditConfigurationAssistantNoData"; }
    internal static string AuditConfigurationAssistantAuditForDomains() { return "AuditConfigurationAssistantAuditForDomains"; }
    internal static string AuditConfigurationAssistantConfigDataPartition() { return "AuditConfigurationAssistantConfigDataPartition"; }
    internal static string AuditConfigurationAssistantConfigSchemaPartition() { return "AuditConfigurationAssistantConfigSchemaPartition"; }
}
