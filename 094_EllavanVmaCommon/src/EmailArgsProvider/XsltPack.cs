namespace Ellavan.Vma.Common.EmailArgsProvider
{
    /// <summary>
    /// The e-mail component's message templates the providers ask for. Written from its callers.
    /// </summary>
    internal enum XsltPack
    {
        Digest,
        License
    }
}
