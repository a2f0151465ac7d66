/*
 * Redirects event-log writes into the node output. Each event becomes a node holding its entry
 * type, event id and parameters, and the node is written and flushed at once; CheckSource does
 * nothing.
 */
using System.Diagnostics;
using FSCRLib.SCOM;
using FSCRLib.Streams.Util;
using Ellavan.AuditCore;

namespace FSCRLib.Impl.Interoperability
{
    public class HealthLog : IEllaVanEventLog
    {
        private IOutputConveyer<Ellavan.AuditCore.IACNode> output;

        public HealthLog(IOutputConveyer<Ellavan.AuditCore.IACNode> output)
        {
            this.output = output;
        }

        public void CheckSource(string srcName, string logName)
        {
        }

        public void WriteEventWithParams(string eventSource, int eventID, int eventCategory, EventLogEntryType eventType, string[] parameters)
        {
            var instance = new EventInstance(eventID, eventCategory, eventType);
            output.Write(CreateNode(instance, parameters));
            output.Flush();
        }

        private Ellavan.AuditCore.IACNode CreateNode(EventInstance entry, string[] data)
        {
            Ellavan.AuditCore.IACNode node = ACNodeFactory.CreateNode(NegotiationTypes.cnstEventNodeName, NegotiationTypes.cnstEventNodeName);
            // The entry type is stored as its integer value.
            node.CreateAttribute(NegotiationTypes.cnstEventType, (int)entry.EntryType);
            node.CreateAttribute(NegotiationTypes.cnstEventId, entry.InstanceId);
            if (null != data)
            {
                // Parameters are numbered from 1: {"a","b"} gives two attributes, named by
                // formatting cnstEventParamFormat with 1 and 2. A null array adds none.
                int i = 1;
                foreach (var param in data)
                {
                    node.CreateAttribute(string.Format(NegotiationTypes.cnstEventParamFormat, i), param);
                    ++i;
                }
            }
            return node;
        }
    }
}
