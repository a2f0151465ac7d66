namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Names of the report definitions' custom properties and of the hidden report folders.
    /// </summary>
    public static class ReportingConstants
    {
        public const string HiddenReportFolderName = "Hidden";
        public static readonly string[] HiddenFolders = { HiddenReportFolderName, "Subreports" };
        public const string IsOnTopCustomPropertyName = "IsOnTop";
        public const string UseTimeFrameInSubscriptionParameterName = "UseTimeFrameInSubscription";
        public const string ReportVersionPropertyName = "ReportVersion";
        public const string AuditedSystemIdPropertyName = "AuditedSystemId";
        public const string ReportIdPropertyName = "ReportId";
        public const string LinkedReportsCustomPropertyName = "LinkedReports";
    }
}
