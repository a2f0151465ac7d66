using System;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using Security.Tests.AuditCore;

namespace Security.Tests.ChangeReporterConfigurator
{
    /// <summary>
    /// A configuration store in a new folder holding the nodes the configurator reads at start:
    /// Configuration (managed objects, common settings, meta information), the audit archive
    /// account and the subscriptions root.
    /// </summary>
    public abstract class ConfiguratorStore : StoreFolderTest
    {
        protected readonly IConfigServer Server = ConfigServerFactory.GetInstance();

        protected IACNode Configuration;

        protected ConfiguratorStore()
        {
            Configuration = ACNodeFactory.CreateNode("Configuration");
            Configuration.AddChild("ManagedObjects");
            IACNode common = Configuration.AddChild("CommonSettings");
            common.AddChild("SmtpSettings");
            common.AddChild("AuditArchiveSettings").SetAttribute("UseCustomAccount", false);
            common.AddChild("SQLReportingSettings");
            common.AddChild("Retention");
            common.AddChild("AccountInfo");
            Configuration.AddChild("MetaInformation").AddChild("Collectors");
            Server.Store(Configuration, EnumStoreMode.esmReplace);

            using (IACNode account = ACNodeFactory.CreateNode("AuditArchive"))
            {
                account.SetAttribute("AccountName", "archiver");
                account.SetAttribute("AccountPassword", "secret");
                Server.Store(account, EnumStoreMode.esmReplace);
            }

            using (IACNode ui = ACNodeFactory.CreateNode("Analytics UI"))
            {
                ui.AddChild("Subscriptions");
                Server.Store(ui, EnumStoreMode.esmReplace);
            }
        }

        protected IACNode Common(string name)
        {
            return Configuration.GetChildByName("CommonSettings").GetChildByName(name);
        }

        protected void StoreConfiguration()
        {
            Server.Store(Configuration, EnumStoreMode.esmUpdate);
        }
    }
}
