namespace SCMLib.EventAnalysis
{
    /// <summary>
    /// Names the event analysis shares: the event data fields it reads, the event sources it
    /// accepts, and the object types, paths and separators of the changes it builds.
    /// </summary>
    internal static class Constants
    {
        // Audit policy events (4719, 4817, 4912).
        internal const string AUDIT_POLICY_EVENT_ID = "Audit Policy";
        internal const string AUDIT_POLICY_EVENT_OBJECT_TYPE = "Audit Policy";
        internal const string AUDIT_OBJECT_TYPE = "Audit Policy for Account";
        internal const string AWPAE_USER = "System";
        internal const string AWPAE_DOMAIN = "NT AUTHORITY";
        internal const string SACL_LABEL = "SACL";
        internal const string SUBCATEGORY_KEY = "SubcategoryGuid";
        internal const string SUB_ID_NEW_AUDIT_POLICY_KEY = "AuditPolicyChanges";
        internal const string SUB_ID_OLD_AUDIT_POLICY_KEY = "OldAuditPolicyChanges";
        internal const string TARGET_USER_SID = "TargetUserSid";

        // Shutdown (1074 from User32, 6008 from EventLog) and service state events.
        internal const string SHUTDOWN_EVENT_SOURCE = "User32";
        internal const string SERVICE_STATE_EVENT_SOURCE = "EventLog";
        internal const string EVENT_USER_NAME_KEY = "param7";
        internal const string EVENT_COMMENT_KEY = "param6";
        internal const string EVENT_REASON_CODE_KEY = "param4";
        internal const string SHUTDOWN_TIME_KEY = "param1";
        internal const string COMMENT_KEY = "param2";
        internal const string SERVICES_CONFIG_OBJ_ID = "Computer";
        internal const string SERVICES_CONFIG_OBJ_TYPE = "Computer";
        internal const string POSSIBLE_ADMIN_ROW = "Possible reason: ";

        internal const string EVENT_VALUE_SEPARATOR = " ";
        internal const string DetailSeparator = "; ";
    }
}
