/*
 * Contract to read, update and save public API settings.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public interface IPublicApiService
    {
        PublicApiSettings Read();
        void Update(PublicApiSettings apiSettings);
        void Save();
    }
}
