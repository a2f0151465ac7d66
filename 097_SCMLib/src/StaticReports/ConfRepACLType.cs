namespace SCMLib.StaticReports
{
    /// <summary>
    /// The kind of access list a ConfRep security value holds.
    /// </summary>
    public enum ConfRepACLType
    {
        NTFSAcl
    }
}
