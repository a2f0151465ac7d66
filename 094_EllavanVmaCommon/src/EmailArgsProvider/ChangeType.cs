namespace Ellavan.Vma.Common.EmailArgsProvider
{
    /// <summary>
    /// The action stored on a change node, which the summary notification counts. Written from its
    /// caller (SummaryEmailSenderArgsProvider).
    /// </summary>
    internal enum ChangeType
    {
        Add = 1,
        Remove,
        Modify,
        Move,
        Rename,
        Success_Logon,
        Fail_Logon
    }
}
