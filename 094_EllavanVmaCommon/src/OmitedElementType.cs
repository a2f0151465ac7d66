namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Whether an omit rule names an object or a property. Written from its caller
    /// (CRVMObjectHandler.OmitElement).
    /// </summary>
    public enum OmitedElementType
    {
        Object,
        Property
    }
}
