/*
 * Loads tracing settings from a chain of sources: the specific settings file, then the shared
 * default file, then built-in defaults from the factory.
 */
namespace EllaVan.CommonHelper.Tracing {
    public class CommonTracingSettingsManager {
        private readonly string settingsPath;
        private readonly string defaultSettingsPath;

        public CommonTracingSettingsManager(string settingsPath, string defaultSettingsPath) {
            this.settingsPath = settingsPath;
            this.defaultSettingsPath = defaultSettingsPath;
        }

        public TracingSettings LoadSettings() {
            TracingSettings result;
            if (TracingSettingsXmlFileStorage.TryLoad(settingsPath, out result)) {
                return result;
            }

            return LoadCommon();
        }

        /// <summary>
        /// Skips the specific file, so callers get the shared or built-in settings even when a
        /// specific file exists.
        /// </summary>
        public TracingSettings LoadCommon() {
            TracingSettings settings;
            if (TracingSettingsXmlFileStorage.TryLoad(defaultSettingsPath, out settings)) {
                return settings;
            }

            settings = TracingSettingsFactory.CreateDefaultTracingSettings();
            return settings;
        }
    }
}
