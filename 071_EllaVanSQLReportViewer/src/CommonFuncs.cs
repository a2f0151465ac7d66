/*
 * Checks that a settings object has non-empty SQL server, database and report server values;
 * passing a null settings object throws.
 */
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    public class CommonFuncs
    {
        public static bool IsSettingsConfiguredSRS(SQLReportingSettings SQLSettings)
        {
            return (
                        !string.IsNullOrEmpty(SQLSettings.SQLServer) &&
                        !string.IsNullOrEmpty(SQLSettings.DataBase) &&
                        !string.IsNullOrEmpty(SQLSettings.SRSReportServer)
                );
        }
    }
}
