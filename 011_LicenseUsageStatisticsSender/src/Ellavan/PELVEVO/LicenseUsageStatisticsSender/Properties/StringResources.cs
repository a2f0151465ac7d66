using System.Resources;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Properties
{
    /// <summary>
    /// Reads the texts of StringResources.resx.
    /// </summary>
    internal static class StringResources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("Ellavan.PELVEVO.LicenseUsageStatisticsSender.Properties.StringResources", typeof(StringResources).Assembly);

        internal static string LicenseUsageInformationRequestHandler_RequestAndPostLicenseUsageInformation_
        {
            get { return resourceManager.GetString("LicenseUsageInformationRequestHandler_RequestAndPostLicenseUsageInformation_"); }
        }

        internal static string LicenseUsageInformationRequestHandler_RequestAndPostLicenseUsageInformation__
        {
            get { return resourceManager.GetString("LicenseUsageInformationRequestHandler_RequestAndPostLicenseUsageInformation__"); }
        }

        internal static string MSPLicenseReportApplicationController_CreateAndStartProcess_Create_and_start_process_
        {
            get { return resourceManager.GetString("MSPLicenseReportApplicationController_CreateAndStartProcess_Create_and_start_process_"); }
        }

        internal static string MSPLicenseReportApplicationController_CreateAndStartProcess__exception_creating_processess__0__
        {
            get { return resourceManager.GetString("MSPLicenseReportApplicationController_CreateAndStartProcess__exception_creating_processess__0__"); }
        }

        internal static string MSPLicenseReportApplicationController_CreateAndStartProcess__path_to_process__0__
        {
            get { return resourceManager.GetString("MSPLicenseReportApplicationController_CreateAndStartProcess__path_to_process__0__"); }
        }

        internal static string ___comparing_registration_date___0__with_current_date___1_
        {
            get { return resourceManager.GetString("___comparing_registration_date___0__with_current_date___1_"); }
        }

        internal static string ___unregistering_wtchdog_timer_if_any__
        {
            get { return resourceManager.GetString("___unregistering_wtchdog_timer_if_any__"); }
        }

        internal static string __report_about_failure
        {
            get { return resourceManager.GetString("__report_about_failure"); }
        }

        internal static string __skip_sending_because_no_license_information
        {
            get { return resourceManager.GetString("__skip_sending_because_no_license_information"); }
        }

        internal static string __wait_until_the_next_day
        {
            get { return resourceManager.GetString("__wait_until_the_next_day"); }
        }

        internal static string _registering_watchdog_timer_at__0_
        {
            get { return resourceManager.GetString("_registering_watchdog_timer_at__0_"); }
        }

        internal static string _registering_watchdog_timer_required
        {
            get { return resourceManager.GetString("_registering_watchdog_timer_required"); }
        }

        internal static string _sending_statistic
        {
            get { return resourceManager.GetString("_sending_statistic"); }
        }
    }
}
