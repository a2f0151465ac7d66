namespace SCMLib.StateInTime.StateInTimeUpload
{
    /// <summary>
    /// Whether a ConfRep permission entry allows or denies.
    /// </summary>
    public enum ConfRepSecurityEntryType
    {
        Allow,
        Deny
    }
}
