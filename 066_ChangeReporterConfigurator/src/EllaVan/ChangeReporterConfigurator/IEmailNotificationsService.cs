/*
 * Contract to read, update and save email notification settings.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public interface IEmailNotificationsService
    {
        EmailNotificationsSettings Read();
        void Update(EmailNotificationsSettings settings);
        void Save();
    }
}
