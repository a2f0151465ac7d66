namespace Ellavan.Vma.Common
{
    /// <summary>
    /// A property whose change makes another property of the same object count as changed, read
    /// from the properties list by CRVMObjectHandler. Written from its callers.
    /// </summary>
    public class DependentProps
    {
        public string Property { get; set; }

        public string Value { get; set; }

        public string DependentProp { get; set; }
    }
}
