namespace SCMLib
{
    /// <summary>
    /// Names of the nodes, attributes and values of a notification mail's data. Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class EmailResources
    {
        public const string Added = "Added";
        public const string AttachmentFileNameAttr = "AttachmentFileNameAttr";
        public const string AttachmentFileNameText = "AttachmentFileNameText";
        public const string ChangeTypeAttr = "ChangeTypeAttr";
        public const string ChangesNodeType = "ChangesNodeType";
        public const string CollectorDataNode = "CollectorDataNode";
        public const string CollectorGUIDAttr = "CollectorGUIDAttr";
        public const string CollectorNameAttr = "CollectorNameAttr";
        public const string CollectorSiteCodeAttr = "CollectorSiteCodeAttr";
        public const string CompressAttachmentAttr = "CompressAttachmentAttr";
        public const string ComputerAttr = "ComputerAttr";
        public const string ContainsChangesInAttachmentAttr = "ContainsChangesInAttachmentAttr";
        public const string CountAttr = "CountAttr";
        public const string DaysLeftAttr = "DaysLeftAttr";
        public const string DisplayWorkstationAttr = "DisplayWorkstationAttr";
        public const string EmailNodeType = "EmailNodeType";
        public const string EmailSubjectAttr = "EmailSubjectAttr";
        public const string EmailSubjectText = "EmailSubjectText";
        public const string ErrorEmailBusy = "ErrorEmailBusy";
        public const string ErrorSendEmail = "ErrorSendEmail";
        public const string FailedModified = "FailedModified";
        public const string IsArchiveOnlyAttr = "IsArchiveOnlyAttr";
        public const string IsFirstCollectionAttr = "IsFirstCollectionAttr";
        public const string IsOutOfComplianceAttr = "IsOutOfComplianceAttr";
        public const string ItemNodeType = "ItemNodeType";
        public const string ItemsNodeType = "ItemsNodeType";
        public const string LicenseAttr = "LicenseAttr";
        public const string LicenseTypeAttr = "LicenseTypeAttr";
        public const string ManagedObjectGUIDAttr = "ManagedObjectGUIDAttr";
        public const string Metadata = "Metadata";
        public const string Modified = "Modified";
        public const string Moved = "Moved";
        public const string Removed = "Removed";
        public const string Renamed = "Renamed";
        public const string StateAttr = "StateAttr";
        public const string SucceededSentResult = "SucceededSentResult";
        public const string SummaryData = "SummaryData";
        public const string SummaryNodeType = "SummaryNodeType";
        public const string WorkingDirectoryAttr = "WorkingDirectoryAttr";
        public const string XSLTPackAttr = "XSLTPackAttr";
    }
}
