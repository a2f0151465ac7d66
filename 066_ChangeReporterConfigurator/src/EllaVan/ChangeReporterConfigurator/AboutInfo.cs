/*
 * Holds a single mutable flag, backed by a private field, for new-version notification.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public class AboutInfo
    {
        private bool notifyAboutNewVersion;

        public bool NotifyAboutNewVersion
        {
            get { return this.notifyAboutNewVersion; }
            set { this.notifyAboutNewVersion = value; }
        }
    }
}
