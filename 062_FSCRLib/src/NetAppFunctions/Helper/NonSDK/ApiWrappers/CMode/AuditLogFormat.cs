/*
 * Chooses the audit log file format: XML or EVTX.
 */
namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    #region AuditLogFormat

    public enum AuditLogFormat
    {
        Xml = 0,
        Evtx = 1,
    }

    #endregion
}
