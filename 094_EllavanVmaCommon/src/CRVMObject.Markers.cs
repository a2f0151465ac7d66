namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The markers of CRVMObjectHandler's mapping templates (placeholder start and end, the
    /// registered-value and null stand-ins, the derived and filter-label mapping codes). Their
    /// texts were not shipped, so each holds its own name.
    /// </summary>
    public partial class CRVMObject
    {
        public const string Void = "CRVMObject.Void";

        public const string Hold = "CRVMObject.Hold";

        public const string Null = "CRVMObject.Null";

        public const string Registered = "CRVMObject.Registered";

        public const string Derived = "CRVMObject.Derived";

        public const string FilterLabel = "CRVMObject.FilterLabel";
    }
}
