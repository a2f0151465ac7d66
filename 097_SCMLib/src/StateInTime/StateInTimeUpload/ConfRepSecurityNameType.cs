namespace SCMLib.StateInTime.StateInTimeUpload
{
    /// <summary>
    /// The kind of account a ConfRep permission names.
    /// </summary>
    public enum ConfRepSecurityNameType
    {
        User
    }
}
