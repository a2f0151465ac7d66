using System;
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.VegaConfiguration
{
    /// <summary>
    /// The SQL auditing settings of one managed object, read from its node in the configuration
    /// server ("monitoringobjects/&lt;id&gt;", named by its Name attribute). Each section is a child
    /// node; a missing one is added with its defaults. The DML rules are read at once.
    /// </summary>
    public class SQLConfiguration : IDisposable
    {
        private readonly IACNode m_node;

        private SQLConfiguration(IACNode node)
        {
            m_node = node;
            DMLConfig = new DMLConfig(Section("DMLConfig"));
            DMLConfig.ReadConfig();
            EventProcessors = new EventProcessorList(Section("EventProcessors"));
            EventsProcessingConfig = new EventProcessingConfig(Section("EventProcessingConfig"));
            EventsTraceSettings = new EventsTraceSettings(Section("EventsTraceSettings"));
            ReadsConfig = new ReadsConfig(Section("ReadsConfig"));
        }

        public static SQLConfiguration GetConfigByManagedObjectGuid(string managedObjectGuid, out string managedObjectName)
        {
            IConfigServer cs = ConfigServerFactory.GetInstance();
            using (IACNode node = cs.RetrieveByPath(ConfigPath.SolutionsPath + managedObjectGuid))
            {
                managedObjectName = node.GetAttributeString("Name", string.Empty);
                return new SQLConfiguration(node.CloneNode(true));
            }
        }

        public DMLConfig DMLConfig { get; set; }

        public EventProcessorList EventProcessors { get; set; }

        public EventProcessingConfig EventsProcessingConfig { get; set; }

        public EventsTraceSettings EventsTraceSettings { get; set; }

        public ReadsConfig ReadsConfig { get; }

        private IACNode Section(string name)
        {
            return m_node.CheckChildByName(name) ?? m_node.AddChild(name);
        }

        public void Dispose()
        {
            DMLConfig?.Dispose();
            EventProcessors?.Dispose();
            EventsProcessingConfig?.Dispose();
            EventsTraceSettings?.Dispose();
            m_node.Dispose();
        }
    }
}
