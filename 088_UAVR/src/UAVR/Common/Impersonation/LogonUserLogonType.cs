namespace UAVR.Common.Impersonation
{
    /// <summary>
    /// Logon types of advapi32 LogonUser.
    /// </summary>
    public enum LogonUserLogonType
    {
        LOGON32_LOGON_INTERACTIVE = 2,
        LOGON32_LOGON_NEW_CREDENTIALS = 9
    }
}
