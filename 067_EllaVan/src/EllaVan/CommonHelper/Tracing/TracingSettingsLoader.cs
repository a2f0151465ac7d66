namespace EllaVan.CommonHelper.Tracing
{
    using System;

    /// <summary>
    /// Tracing settings loader. 
    /// Loads settings from provided path using provided delegate.
    /// </summary>
    public class TracingSettingsLoader
    {
        /// <summary>
        /// This holds a directory, not a file path; the loading delegate appends the settings file
        /// name itself.
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// Any delegate taking a directory fits, such as TracingSettingsXmlFileStorage.Load.
        /// </summary>
        private readonly Func<string, TracingSettings> tracingSettingsLoader;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commonRepositoryPath">Common storage path</param>
        /// <param name="tracingSettingsLoader">Tracing settings loader delegate</param>
        public TracingSettingsLoader(string commonRepositoryPath, Func<string, TracingSettings> tracingSettingsLoader)
        {
            this.filePath = commonRepositoryPath;
            this.tracingSettingsLoader = tracingSettingsLoader;
        }
        
        /// <summary>
        /// Gets collector tracing settings
        /// </summary>
        /// <returns>Tracing settings object</returns>
        public TracingSettings GetSettings()
        {
            // Calls the delegate each time with no caching, so every call reflects the current
            // file state and its failures.
            return this.tracingSettingsLoader(this.filePath);
        }
    }
}
