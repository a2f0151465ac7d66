namespace SCMLib.ServerAnalysis.Native
{
    /// <summary>
    /// The kind of account a SID names (Windows' SID_NAME_USE).
    /// </summary>
    public enum SID_NAME_USE
    {
        SidTypeUser = 1,
        SidTypeGroup,
        SidTypeDomain,
        SidTypeAlias,
        SidTypeWellKnownGroup,
        SidTypeDeletedAccount,
        SidTypeInvalid,
        SidTypeUnknown,
        SidTypeComputer,
        SidTypeLabel
    }
}
