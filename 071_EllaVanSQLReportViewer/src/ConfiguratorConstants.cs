namespace EllaVan.SQLReportViewer
{
    public static class ConfiguratorConstants
    {
        /// <summary>
        /// The date-window parameters that ReportProcessor fills.
        /// </summary>
        public const string StartDateParameterName = ReportProcessor.ParameterDateFrom;
        public const string EndDateParameterName = ReportProcessor.ParameterDateTo;
    }
}
