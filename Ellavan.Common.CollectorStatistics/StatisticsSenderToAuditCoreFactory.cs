using System;
using System.Reflection;
using Ellavan.AuditCore;

namespace Ellavan.Common.CollectorStatistics
{
    public interface IStatisticsSender
    {
        void Send(object statistics);
    }

    /// <summary>
    /// Makes senders that store statistics records in the AuditCore configuration server under
    /// UsageStatistics/&lt;frame&gt;, one node per record; the success callback gets the stored
    /// node's path, the failure callback the host that could not be reached.
    /// </summary>
    public class StatisticsSenderToAuditCoreFactory
    {
        public const string StatisticsRootPath = "UsageStatistics";

        private readonly Action<string> _onSuccess;
        private readonly Action<string> _onFailure;
        private readonly IConfigServer _configServer;

        /// <param name="configServer">The server to send to; null takes the local one.</param>
        public StatisticsSenderToAuditCoreFactory(Action<string> onSuccess, Action<string> onFailure, IConfigServer configServer)
        {
            _onSuccess = onSuccess;
            _onFailure = onFailure;
            _configServer = configServer;
        }

        public IStatisticsSender CreateSender()
        {
            return new Sender(this);
        }

        private sealed class Sender : IStatisticsSender
        {
            private readonly StatisticsSenderToAuditCoreFactory _factory;

            public Sender(StatisticsSenderToAuditCoreFactory factory)
            {
                _factory = factory;
            }

            public void Send(object statistics)
            {
                var root = (StatisticsRootAttribute)Attribute.GetCustomAttribute(statistics.GetType(), typeof(StatisticsRootAttribute));
                if (root == null)
                    throw new ArgumentException("No StatisticsRoot on " + statistics.GetType());

                using (IACNode tree = ACNodeFactory.CreateNode(StatisticsRootPath))
                {
                    IACNode record = tree.AddChild(root.Frame).AddChild(Guid.NewGuid().ToString(), root.Name);
                    Fill(record, statistics);
                    string path = StatisticsRootPath + "/" + root.Frame + "/" + record.Name;
                    try
                    {
                        (_factory._configServer ?? ConfigServerFactory.GetInstance()).Store(tree, EnumStoreMode.esmUpdate);
                    }
                    catch (Hrx)
                    {
                        _factory._onFailure?.Invoke(Environment.MachineName);
                        return;
                    }
                    _factory._onSuccess?.Invoke(path);
                }
            }

            private static void Fill(IACNode node, object statistics)
            {
                foreach (PropertyInfo property in statistics.GetType().GetProperties())
                {
                    var value = (StatisticsValueAttribute)Attribute.GetCustomAttribute(property, typeof(StatisticsValueAttribute));
                    object v = value == null ? null : property.GetValue(statistics, null);
                    switch (v)
                    {
                        case null:
                            break;
                        case string s:
                            node.SetAttribute(value.Name, s);
                            break;
                        case int i:
                            node.SetAttribute(value.Name, i);
                            break;
                        case long l:
                            node.SetAttribute(value.Name, l);
                            break;
                        case bool b:
                            node.SetAttribute(value.Name, b);
                            break;
                        default:
                            Fill(node.AddChild(value.Name), v);
                            break;
                    }
                }
            }
        }
    }
}
