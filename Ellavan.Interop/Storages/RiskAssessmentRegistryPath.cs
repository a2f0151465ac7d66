namespace Ellavan.Interop.Storages
{
    /// <summary>
    /// Names of the risk assessment's stored data: its settings file, the compressed results files
    /// and the configuration paths of each risk's counter properties.
    /// </summary>
    public static class RiskAssessmentRegistryPath
    {
        public const string Settings = "Settings";
        public const string ResultsFileExt = ".zip";
        public const string RisksPropertiesPrefix = @"Risks\";
        public const string RiskCounterPropertiesSuffix = @"\CounterProperties";
    }

    /// <summary>
    /// Names shared by the risk results files.
    /// </summary>
    public static class RiskGeneralRegistryPath
    {
        /// <summary>The extension of an uncompressed results file.</summary>
        public const string Ext = ".xml";
    }
}
