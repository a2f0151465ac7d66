namespace SCMLib.Impersonation
{
    /// <summary>
    /// The values LogonUser, DuplicateToken and DuplicateHandle are called with.
    /// </summary>
    internal static class ImpersonationData
    {
        internal enum LogonType
        {
            INTERACTIVE = 2,
            NETWORK = 3,
            BATCH = 4,
            SERVICE = 5,
            NEW_CREDENTIALS = 9
        }

        internal enum LogonProvider
        {
            DEFAULT = 0
        }

        internal enum ImpersonationLevel
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3
        }

        internal enum Options
        {
            DuplicateCloseSource = 1,
            DuplicateSameAccess = 2
        }
    }
}
