namespace SCMLib.EventAnalysis.AuditTypes
{
    /// <summary>
    /// The member-history detail of a group and the text of a member moved between groups.
    /// </summary>
    internal static class SCMTypes
    {
        internal const string CRAdMemberHistory = "Member History";
        internal const string DescriptionGroup = "Group ";
        internal const string DescriptionMovedFrom = " moved from ";
    }

    /// <summary>
    /// How an account is written as domain and user.
    /// </summary>
    internal static class SecurityHelper
    {
        internal const string AccountSeparator = "\\";
    }
}
