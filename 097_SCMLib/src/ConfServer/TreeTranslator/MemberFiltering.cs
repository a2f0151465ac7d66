namespace SCMLib.ConfServer.TreeTranslator
{
    /// <summary>
    /// Which members the tree translator writes: all fields, or only those marked for translation.
    /// </summary>
    public enum MemberFiltering
    {
        AllFields,
        MarkedFieldsOnly
    }
}
