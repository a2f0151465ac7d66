namespace Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems
{
    /// <summary>
    /// Names of the SPA collector's nodes and attributes under a managed object's audited systems
    /// (ManagedObjects/&lt;object&gt;/AuditedSystems/&lt;Name&gt;). The collector's node name is its Guid;
    /// the shipped code does not hold it, so this build gives the collector one of its own.
    /// </summary>
    public static class SpaCollectorNode
    {
        public static readonly string Name = "88D195D6-C9F2-4BFE-945E-1162E9ECC7C6";
        public static readonly string Enabled = "Enabled";
        public static readonly string AutoAudit = "autoAudit";

        public static readonly Workstation Workstation = new Workstation();
        public static readonly Membership Membership = new Membership();

        public static class ScopeItems
        {
            public static readonly string Name = "ScopeItems";

            /// <summary>
            /// A scope item is one farm, named by its Central Administration URL.
            /// </summary>
            public static class Item
            {
                public static readonly string NodeType = "ScopeItem";

                public static readonly string EventServicePort = "EventServicePort";
                public static readonly string EventsPerRequestCount = "EventsPerRequestCount";
                public static readonly string AuditSecurityEvents = "AuditSecurityEvents";
                public static readonly string AuditContentEvents = "AuditContentEvents";
                public static readonly string CollectSnapshot = "CollectSnapshot";
                public static readonly string AuditAllFarm = "AuditAllFarm";
                public static readonly string AuditViewAllFarm = "AuditViewAllFarm";
                public static readonly string SynchronizeTimePeriod = "SynchronizeTimePeriod";
                public static readonly string ConfigurationTimePeriod = "ConfigurationTimePeriod";
                public static readonly string DelayTimePeriod = "DelayTimePeriod";
                public static readonly string DefaultSiteCollectionLogRetention = "DefaultSiteCollectionLogRetention";
                public static readonly string SynchronizationTaskWaitTimeout = "SynchronizationTaskWaitTimeout";
                public static readonly string AsyncSetAudit = "AsyncSetAudit";
                public static readonly string AsyncSetAuditTimeout = "AsyncSetAuditTimeout";
                public static readonly string DailyForceUpdate = "DailyForceUpdate";
                public static readonly string MaxThreadsForSites = "MaxThreadsForSites";
                public static readonly string UpdateAuditConfigPeriod = "UpdateAuditConfigPeriod";
                public static readonly string SaveCachePeriod = "SaveCachePeriod";

                public static class Deploy
                {
                    public static readonly string Name = "Deploy";
                    public static readonly string Method = "Method";
                    public static readonly string TargetComputer = "TargetComputer";
                    public static readonly string Timeout = "Timeout";
                }

                public static class ViewConfiguration
                {
                    public static readonly string Name = "ViewConfiguration";
                    public static readonly string Enabled = "Enabled";
                    public static readonly string AuditChildWebSites = "AuditChildWebSites";
                }

                public static class SelectedAuditItems
                {
                    public static readonly string Name = "SelectedAuditItems";

                    public static class Item
                    {
                        public static readonly string Url = "Url";
                        public static readonly string ObjectType = "ObjectType";
                        public static readonly string AuditType = "AuditType";
                    }
                }

                public static class Retention
                {
                    public static readonly string Name = "Retention";

                    public static class SharePointEvent
                    {
                        public static readonly string Name = "SharePointEvent";
                        public static readonly string Enabled = "Enabled";
                        public static readonly string Period = "Period";
                    }
                }

                /// <summary>
                /// The retention section as earlier versions wrote it, read where the current one
                /// is missing.
                /// </summary>
                public static class RetentionTraditional
                {
                    public static readonly string Name = "RetentionTraditional";
                }

                public static class SPAConfiguration
                {
                    public static readonly string Name = "SPAConfiguration";
                }
            }
        }
    }
}
