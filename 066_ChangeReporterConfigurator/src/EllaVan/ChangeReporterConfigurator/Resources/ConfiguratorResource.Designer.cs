using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace EllaVan.ChangeReporterConfigurator.Resources
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    public class ConfiguratorResource
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EllaVan.ChangeReporterConfigurator.Resources.ConfiguratorResource", typeof(ConfiguratorResource).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string CannotFoundProvidersError => ResourceManager.GetString("CannotFoundProvidersError", resourceCulture);

        public static string CannotLoadAuditCoreServerMessage => ResourceManager.GetString("CannotLoadAuditCoreServerMessage", resourceCulture);

        public static string CannotReadAuditedSystems => ResourceManager.GetString("CannotReadAuditedSystems", resourceCulture);

        public static string CannotReadSMTPPasswordDescription => ResourceManager.GetString("CannotReadSMTPPasswordDescription", resourceCulture);

        public static string CannotReadSMTPPasswordError => ResourceManager.GetString("CannotReadSMTPPasswordError", resourceCulture);

        public static string DisabledTaskExceptionMessage => ResourceManager.GetString("DisabledTaskExceptionMessage", resourceCulture);

        public static string LogEventEndNotificationSender => ResourceManager.GetString("LogEventEndNotificationSender", resourceCulture);

        public static string LogEventStartNotificationSender => ResourceManager.GetString("LogEventStartNotificationSender", resourceCulture);

        public static string RootNode => ResourceManager.GetString("RootNode", resourceCulture);

        public static string UnableUpdateTaskMessage => ResourceManager.GetString("UnableUpdateTaskMessage", resourceCulture);

        public static string ApiObjectNodeName => ResourceManager.GetString("ApiObjectNodeName", resourceCulture);

        public static string ContainerNameAttribute => ResourceManager.GetString("ContainerNameAttribute", resourceCulture);

        public static string EventSourceName => ResourceManager.GetString("EventSourceName", resourceCulture);

        public static string LicenseTypeEnterprise => ResourceManager.GetString("LicenseTypeEnterprise", resourceCulture);

        public static string LicenseTypeFreeware => ResourceManager.GetString("LicenseTypeFreeware", resourceCulture);

        public static string LicenseTypeTrial => ResourceManager.GetString("LicenseTypeTrial", resourceCulture);

        public static string LicenseTypeUnavailable => ResourceManager.GetString("LicenseTypeUnavailable", resourceCulture);

        public static string PublicApiEnabledAttribute => ResourceManager.GetString("PublicApiEnabledAttribute", resourceCulture);

        public static string PublicApiPortAttribute => ResourceManager.GetString("PublicApiPortAttribute", resourceCulture);

        public static string PublicApiProtocolAttribute => ResourceManager.GetString("PublicApiProtocolAttribute", resourceCulture);

        public static string PublicApiProtocolHttpValue => ResourceManager.GetString("PublicApiProtocolHttpValue", resourceCulture);

        public static string PublicApiProtocolHttpsValue => ResourceManager.GetString("PublicApiProtocolHttpsValue", resourceCulture);

        public static string PublicApiStoreAttribute => ResourceManager.GetString("PublicApiStoreAttribute", resourceCulture);

        public static string PublicApiThumbprintAttribute => ResourceManager.GetString("PublicApiThumbprintAttribute", resourceCulture);
    }
}
