/*
 * Checks that a report server can be reached with the configured credentials by connecting and
 * listing the root folder. Any failure is turned into a single exception type.
 */
using System;
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator;
using Microsoft.SqlServer.ReportingServices2005;
using PrivaLio.SRS;

namespace EllaVan.SQLReportViewer
{
    public class ReportServerValidator
    {
        public static void CheckReportServer(SQLReportingSettings sqlSettings)
        {
            CheckReportServer(sqlSettings.SRSReportServer, sqlSettings.ReportServerUserName, sqlSettings.ReportServerPassword);
        }

        private static void CheckReportServer(string reportServerUrl, string userName, string password)
        {
            try
            {
                // Create a new WebService proxy. 
                using (SRS_Util rs = new SRS_Util())
                {
                    rs.Connect(reportServerUrl, userName, password);

                    // quick test for unauthorized or unreachable ReportServer:
                    CatalogItem[] content = rs.ListChildren("/", false);
                    Trace.TraceInformation("Connected to default SRS instance");
                    foreach(var item in content)
                        Trace.TraceInformation(item.Path ?? String.Empty);
                }
            }
            catch(Exception exc)
            {
                // Any exception from connecting, listing or tracing is wrapped here, so callers
                // handle one exception type and the cause is kept inside it.
                throw new InvalidReportServerException(exc);
            }
        }
    }
}
