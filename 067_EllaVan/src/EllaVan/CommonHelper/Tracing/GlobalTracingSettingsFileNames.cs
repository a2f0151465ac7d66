namespace EllaVan.CommonHelper.Tracing
{
    /// <summary>
    /// File names of the shared tracing settings.
    /// </summary>
    public static class GlobalTracingSettingsFileNames
    {
        /// <summary>
        /// Tracing definitions file, looked up in the settings directory.
        /// </summary>
        public const string TracingDefinitionsFileName = "TracingDefinitions.xml";
    }
}
