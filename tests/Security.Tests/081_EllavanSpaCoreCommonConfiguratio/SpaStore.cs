using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Security.Tests.AuditCore;
using Item = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item;

namespace Security.Tests.SpaCoreCommonConfigurations
{
    /// <summary>
    /// A configuration store in a new folder holding one managed object, "farm1", with its SPA
    /// collector and one scope item for the Central Administration URL Url, filled as the
    /// console writes it.
    /// </summary>
    public abstract class SpaStore : StoreFolderTest
    {
        protected const string Url = "http://ca.example:2013";
        protected const string CollectorPath = "/_CONFIGURATION/ManagedObjects/farm1/AuditedSystems/";
        protected static readonly Guid StoredItemKey = Guid.NewGuid();
        protected readonly IConfigServer Server = ConfigServerFactory.GetInstance();

        protected readonly IACNode ManagedObject;
        protected readonly IACNode Collector;
        protected readonly IACNode ScopeItem;

        protected SpaStore()
        {
            var root = ACNodeFactory.CreateNode("_CONFIGURATION");
            ManagedObject = root.AddChild("ManagedObjects").AddChild("farm1");
            ManagedObject.SetAttribute("Name", "SharePoint farm");
            ManagedObject.SetAttribute("Enabled", true);
            IACNode recipient = ManagedObject.AddChild("Emails").AddChild(Guid.NewGuid().ToString());
            recipient.SetAttribute("email", "admin@example.com");
            recipient.SetAttribute("Enabled", true);

            Collector = ManagedObject.AddChild("AuditedSystems").AddChild(SpaCollectorNode.Name);
            Collector.SetAttribute(SpaCollectorNode.Enabled, true);
            Collector.SetAttribute(SpaCollectorNode.AutoAudit, false);
            Collector.AddChild("Membership").SetAttribute("Enabled", false);
            IACNode logon = Collector.AddChild("Logon");
            logon.SetAttribute("Enabled", true);
            logon.SetAttribute("ResolveMacAddress", true);

            ScopeItem = Collector.AddChild(SpaCollectorNode.ScopeItems.Name).AddChild("item1", Item.NodeType);
            ScopeItem.SetAttribute("Name", Url);
            ScopeItem.SetAttribute(Item.EventServicePort, 6010);
            ScopeItem.SetAttribute(Item.EventsPerRequestCount, 100u);
            ScopeItem.SetAttribute(Item.AuditSecurityEvents, false);
            ScopeItem.SetAttribute(Item.AuditContentEvents, true);
            ScopeItem.SetAttribute(Item.AuditAllFarm, false);
            ScopeItem.SetAttribute(Item.SynchronizeTimePeriod, "00:10:00");
            ScopeItem.SetAttribute(Item.DelayTimePeriod, "00:00:05");
            ScopeItem.SetAttribute(Item.DefaultSiteCollectionLogRetention, 3);
            ScopeItem.SetAttribute(Item.SynchronizationTaskWaitTimeout, "02:00:00");
            ScopeItem.SetAttribute(Item.MaxThreadsForSites, 4u);
            IACNode deploy = ScopeItem.AddChild(Item.Deploy.Name);
            deploy.SetAttribute(Item.Deploy.Method, "CopyToTarget");
            deploy.SetAttribute(Item.Deploy.TargetComputer, "web01");
            deploy.SetAttribute(Item.Deploy.Timeout, "00:20:00");
            IACNode view = ScopeItem.AddChild(Item.ViewConfiguration.Name);
            view.SetAttribute(Item.ViewConfiguration.Enabled, true);
            view.SetAttribute(Item.ViewConfiguration.AuditChildWebSites, true);
            IACNode selected = ScopeItem.AddChild(Item.SelectedAuditItems.Name).AddChild(StoredItemKey.ToString());
            selected.SetAttribute(Item.SelectedAuditItems.Item.Url, "http://sp/sites/hr");
            selected.SetAttribute(Item.SelectedAuditItems.Item.ObjectType, "SiteCollection");
            selected.SetAttribute(Item.SelectedAuditItems.Item.AuditType, 6ul);
            IACNode retention = ScopeItem.AddChild(Item.Retention.Name).AddChild(Item.Retention.SharePointEvent.Name);
            retention.SetAttribute(Item.Retention.SharePointEvent.Enabled, false);
            retention.SetAttribute(Item.Retention.SharePointEvent.Period, 864000000000L);
            IACNode account = ScopeItem.AddChild("RequestorSettings");
            account.SetAttribute("Username", @"CORP\spaudit");
            account.SetAttribute("Password", "secret");
        }

        protected void Store()
        {
            using (IACNode root = ManagedObject.GetParent().GetParent())
                Server.Store(root, EnumStoreMode.esmReplace);
        }

        protected ManagedObjectNode Farm()
        {
            return new ManagedObjectNode(ConfigServerFactory.GetInstance, "farm1", new NoLockPolicy());
        }

        protected IACNode Retrieve(string path)
        {
            return Server.RetrieveByPath(path);
        }
    }
}
