namespace SCMLib
{
    /// <summary>
    /// Names of the kinds of objects the change records name (local groups, users, shares...). Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class StringEntities
    {
        public const string Group = "Group";
        public const string LocalGroup = "LocalGroup";
        public const string LocalGroupMembers = "LocalGroupMembers";
        public const string LocalUser = "LocalUser";
        public const string LocalUserPassword = "LocalUserPassword";
        public const string NewMaxUsers = "NewMaxUsers";
        public const string NewRemark = "NewRemark";
        public const string NewShareFlags = "NewShareFlags";
        public const string OldMaxUsers = "OldMaxUsers";
        public const string OldRemark = "OldRemark";
        public const string OldShareFlags = "OldShareFlags";
        public const string SDNewValue = "SDNewValue";
        public const string SDOldValue = "SDOldValue";
        public const string ShareName = "ShareName";
        public const string SharePath = "SharePath";
        public const string SubjectDomainName = "SubjectDomainName";
        public const string SubjectLogonID = "SubjectLogonID";
        public const string SubjectUserName = "SubjectUserName";
        public const string User = "User";
    }
}
