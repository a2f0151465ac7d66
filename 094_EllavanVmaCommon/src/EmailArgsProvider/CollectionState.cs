namespace Ellavan.Vma.Common.EmailArgsProvider
{
    /// <summary>
    /// The state a notification reports for the collection. Written from its caller.
    /// </summary>
    internal enum CollectionState
    {
        None,
        Warning,
        Error
    }
}
