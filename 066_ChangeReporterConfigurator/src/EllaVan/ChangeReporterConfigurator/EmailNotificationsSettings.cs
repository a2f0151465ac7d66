/*
 * Holds the one recipient setting for health alert notifications, exposed as SendHealthAlertsTo.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public class EmailNotificationsSettings
    {
        private string _recipientForHealthNotifications;

        public string SendHealthAlertsTo
        {
            get { return _recipientForHealthNotifications; }
            set { _recipientForHealthNotifications = value; }
        }
    }
}
