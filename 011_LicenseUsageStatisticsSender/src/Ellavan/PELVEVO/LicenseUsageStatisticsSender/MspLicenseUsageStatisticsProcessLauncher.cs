/*
 * Starts a new hidden process from the file at the Location of the assembly that contains this
 * class. Start returns once the process is launched and does not wait for it to finish. A launch
 * failure is traced and swallowed, so callers never see an exception from Process.Start.
 */
using System.Diagnostics;
using System.Reflection;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Properties;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender
{
    public static class MspLicenseUsageStatisticsProcessLauncher
    {
        public static void Start()
        {
            Trace.TraceInformation(StringResources.MSPLicenseReportApplicationController_CreateAndStartProcess_Create_and_start_process_);
            string executablePath = Assembly.GetExecutingAssembly().Location;
            Trace.TraceInformation(StringResources.MSPLicenseReportApplicationController_CreateAndStartProcess__path_to_process__0__, executablePath);
            try
            { 
                Process.Start(new ProcessStartInfo(executablePath)
                {
                    WindowStyle = ProcessWindowStyle.Hidden
                });
            }
            catch (System.Exception e)
            {
                Trace.TraceError(StringResources.MSPLicenseReportApplicationController_CreateAndStartProcess__exception_creating_processess__0__, e.Message);
            }
        }
    }
}
