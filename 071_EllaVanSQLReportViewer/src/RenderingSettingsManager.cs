/*
 * Loads and saves RenderingSettings as RenderingSettings.xml in the executing assembly's
 * directory, through a SettingsFileStorage. On load, the stored AcceptLanguage is normalized
 * through CultureInfo, so later code sees either a valid .NET culture name or an empty string. A
 * file that cannot be read yields default settings instead of an error.
 */
namespace EllaVan.SQLReportViewer
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    public class RenderingSettingsManager
    {
        private readonly ISettingsStorage<RenderingSettings> _storage = new SettingsFileStorage<RenderingSettings>();
        /// <summary>
        /// Built from the assembly location, so the file sits beside the program and not in the
        /// current working directory.
        /// </summary>
        private readonly string _storageFilePath = Path.Combine(GetProgramPath(), "RenderingSettings.xml");

        public RenderingSettingsManager()
        {
        }

        public RenderingSettings Load()
        {
            RenderingSettings settings;
            // Defaults are returned directly and skip normalization, since their AcceptLanguage is
            // already empty.
            if (!this._storage.TryLoad(this._storageFilePath, out settings))
            {
                Trace.TraceError("Cannot load while {0}", new object[] { this._storageFilePath });
                settings = new RenderingSettings();
                Trace.TraceError("Initializing default settings: {0}", new object[] { settings.ToString() });
                return settings;
            }
            string acceptLanguage;
            // For example, "en-us" is rewritten as "en-US", while a name that CultureInfo rejects
            // is cleared to empty.
            if (TryGetNetcultureName(settings.AcceptLanguage, out acceptLanguage))
            {
                settings.AcceptLanguage = acceptLanguage;
            }
            else
            {
                settings.AcceptLanguage = string.Empty;
            }
            return settings;
        }

        public void Save(RenderingSettings settings)
        {
            // A null argument is ignored, leaving any existing file unchanged.
            if (settings != null)
            {
                this._storage.Save(this._storageFilePath, settings);
            }
        }

        private static string GetProgramPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private static bool TryGetNetcultureName(string culture, out string normalizedName)
        {
            CultureInfo info;
            // Null and empty both return false with an empty result, so Load clears the value in
            // either case.
            if (string.IsNullOrEmpty(culture))
            {
                Trace.TraceInformation("Culture not specified");
                normalizedName = string.Empty;
                return false;
            }
            try
            {
                info = new CultureInfo(culture);
                normalizedName = info.Name;
                Trace.TraceInformation("Culture '{0}' normalized as '{1}'", new object[] { culture, normalizedName });
                return true;
            }
            catch (Exception exception)
            {
                Trace.TraceError("Cannot normalize culture name '{0}'. Localization not changed. {1}", new object[] { culture, exception });
                normalizedName = string.Empty;
                return false;
            }
        }
    }
}
