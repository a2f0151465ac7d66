namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Object types, audited-system kinds and GUID marks SnapshotsComparer tests changes with.
    /// Their texts were not shipped, so each holds its own name.
    /// </summary>
    public static class ActivityRecordObjectType
    {
        public const string VIRTUALMACHINE = "VIRTUALMACHINE";
        public const string VM_TEMPLATE = "VM_TEMPLATE";
        public const string VM_APPLIANCE = "VM_APPLIANCE";
    }

    public static class AuditedSystemType
    {
        public const string VMWare_vCenter = "VMWare_vCenter";
    }

    public static class VIODataItem
    {
        public const string VM_CREATE_WITH_WRONG_GUID_PREFIX = "VM_CREATE_WITH_WRONG_GUID_PREFIX";
    }
}
