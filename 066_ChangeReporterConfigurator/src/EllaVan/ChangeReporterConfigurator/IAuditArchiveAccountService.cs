/*
 * Contract to read, update and save audit archive account settings.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public interface IAuditArchiveAccountService
    {
        AuditArchiveAccount Read();
        void Update(AuditArchiveAccount settings);
        void Save();
    }
}
