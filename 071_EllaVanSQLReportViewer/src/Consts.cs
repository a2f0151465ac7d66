namespace EllaVan.SQLReportViewer
{
    internal static class Consts
    {
        /// <summary>
        /// The API settings key below the product key (Wow64RegistryAccessor), and its report execution timeout value (seconds).
        /// </summary>
        public const string EllavanApiRegKey = "Ellavan API";
        public const string ReportViewerExecutionTimeout = "ReportViewerExecutionTimeout";
    }
}
