namespace Ellavan.Vma.Common.Configurations
{
    /// <summary>
    /// Names SnapshotsComparer checks changes against: the unknown actor, the initial-import
    /// property and the VM properties whose appearing or vanishing is no edit. Their texts were
    /// not shipped, so each holds its own name.
    /// </summary>
    public static class Constants
    {
        public static class Change
        {
            public const string ACTOR_UNKNOWN = "ACTOR_UNKNOWN";
            public const string INITIAL_IMPORT_PROP = "INITIAL_IMPORT_PROP";
            public const string VM_STATUS_VMWARE = "VM_STATUS_VMWARE";
            public const string VM_HOST_VMWARE = "VM_HOST_VMWARE";
            public const string VM_NAME_VMWARE = "VM_NAME_VMWARE";
            public const string VM_RP_VMWARE = "VM_RP_VMWARE";
            public const string VM_DATACENTER_VMWARE = "VM_DATACENTER_VMWARE";
        }
    }
}
