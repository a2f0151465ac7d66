namespace Ellavan.Vma.Common
{
    /// <summary>
    /// How often StatusUpdater rewrites the running status: by default only after an update was
    /// counted; Always on every interval. Written from its callers (StatusUpdater, 020).
    /// </summary>
    public enum UpdateStatusMode
    {
        Default,
        Always,
        AllBundles
    }
}
