namespace EllaVan.CommonHelper.Tracing
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using EllaVan.CommonHelper.IO;

    /// <summary>
    /// Tracing storage on a file system implementation
    /// </summary>
    public class TracingSettingsXmlFileStorage
    {
        /// <summary>
        /// Load serialized tracing settings from path
        /// </summary>
        /// <param name="directory">Path to directory to get data from</param>
        /// <param name="tracingSettings">settings</param>
        /// <returns>True if loaded, false otherwise</returns>
        /// <exception cref="ArgumentException">if directory is null</exception>
        public static bool TryLoad(string directory, out TracingSettings tracingSettings)
        {
            // The null or empty check runs before the try block, so this ArgumentException reaches
            // the caller instead of becoming a false result.
            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentException(@"Directory cannot be null or empty", "directory");
            }

            // The out value must be assigned on every return path, so it starts as null and stays
            // null on any failure.
            tracingSettings = null;

            // Every failure from here on, including a parse error, is logged and reported as
            // false.
            try
            {
                Trace.TraceInformation(@"Loading tracing definitions from '{0}'.", directory ?? string.Empty);

                // A missing directory is an expected case, so it is traced as information rather
                // than as an error.
                if (!Directory.Exists(directory))
                {
                    Trace.TraceInformation(@"Configuration directory '{0}' does not exist.", directory ?? string.Empty);
                    return false;
                }

                // The file name is fixed, so every scope directory is read for the same
                // definitions file.
                string configPath = Path.Combine(directory, GlobalTracingSettingsFileNames.TracingDefinitionsFileName);
                // A zero length file is treated like a missing one, so the deserializer is never
                // handed an empty document.
                if (!File.Exists(configPath) || new FileInfo(configPath).Length == 0)
                {
                    Trace.TraceInformation(@"Configuration file '{0}' not found.", configPath ?? string.Empty);
                    return false;
                }

                // The out value is set before the success trace, so the caller never sees true
                // with a null value from this path.
                tracingSettings = ReadFile(configPath);
                Trace.TraceInformation(@"Tracing definitions loaded from '{0}'.", directory ?? string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError(@"Failed to load tracing definitions from '{0}': {1}", directory ?? string.Empty, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Deserialize tracing assembly schema
        /// </summary>
        /// <param name="directory">path to directory where file should be.</param>
        /// <returns>Tracing assembly schema</returns>
        /// <exception cref="ArgumentException">if directory is null</exception>
        public static TracingSettings Load(string directory)
        {
            // Unlike TryLoad, this has no existence check or catch, so a missing or broken file
            // throws to the caller.
            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentException(@"Directory cannot be null or empty", "directory");
            }

            return ReadFile(Path.Combine(directory, GlobalTracingSettingsFileNames.TracingDefinitionsFileName));
        }

        /// <summary>
        /// Reads file and deserializes it.
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>deserialized file</returns>
        private static TracingSettings ReadFile(string filePath)
        {
            // The storage is created per read and is not disposed here, although the reader
            // interface is IDisposable.
            IObjectReader<TracingSettings> reader =
                new SerializableObjectStorage<TracingSettings>(
                    filePath,
                    new XmlObjectSerializer<TracingSettings>());

            return reader.Read();
        }
    }
}
