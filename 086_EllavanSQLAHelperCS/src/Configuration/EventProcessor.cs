/*
 * Exposes one event processor configuration node as typed properties, and each property reads and
 * writes an attribute of the wrapped node directly. The constructor calls Prepare, which stamps
 * the node type as EventProcessor and fills in any missing attribute with a default, so the
 * getters find values even on a fresh node. GetNode returns a CloneNode result, and
 * EventProcessorList adds that result as its child.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class EventProcessor : IACNodeCompatible, IDisposable
    {
        private IACNode processorNode;
        public int CommandExecuteTimeoutInSeconds
        {
            get
            {
                // The 60 passed here is a fallback for the read. Prepare also writes 60 when the
                // attribute is missing, so both paths give the same value.
                return processorNode.GetAttributeInt32("CommandExecuteTimeoutInSeconds", 60);
            }
            set
            {
                processorNode.SetAttribute("CommandExecuteTimeoutInSeconds", value);
            }
        }
        public string EventType
        {
            get
            {
                return processorNode.GetAttributeString("EventType");
            }
            set
            {
                processorNode.SetAttribute("EventType", value);
            }
        }
        public bool Enabled
        {
            get
            {
                return processorNode.GetAttributeBool("Enabled");
            }
            set
            {
                processorNode.SetAttribute("Enabled", value);
            }
        }
        public int MergeInterval
        {
            get
            {
                return processorNode.GetAttributeInt32("MergeInterval");
            }
            set
            {
                processorNode.SetAttribute("MergeInterval", value);
            }
        }
        /// <summary>
        /// This property is backed by the IsAG attribute, not by an attribute named after the
        /// property. Prepare defaults it to true.
        /// </summary>
        public bool CollectMasterAg
        {
            get
            {
                return processorNode.GetAttributeBool("IsAG");
            }
            set
            {
                processorNode.SetAttribute("IsAG", value);
            }
        }
        public EventProcessor(IACNode node)
        {
            processorNode = node;
            Prepare();
        }
        private void Prepare()
        {
            // Prepare checks and sets NodeType here, whereas the settings classes normalize Name.
            if (!processorNode.NodeType.Equals("EventProcessor"))
            {
                processorNode.NodeType = "EventProcessor";
            }
            if (processorNode.CheckAttribute("Enabled") == null)
            {
                processorNode.SetAttribute("Enabled", false);
            }
            if (processorNode.CheckAttribute("EventType") == null)
            {
                processorNode.SetAttribute("EventType", string.Empty);
            }
            if (processorNode.CheckAttribute("MergeInterval") == null)
            {
                // A missing MergeInterval gets -1. A stored value, including 0, is kept as it is.
                processorNode.SetAttribute("MergeInterval", -1);
            }
            if (processorNode.CheckAttribute("IsAG") == null)
            {
                processorNode.SetAttribute("IsAG", true);
            }
            if (processorNode.CheckAttribute("CommandExecuteTimeoutInSeconds") == null)
            {
                processorNode.SetAttribute("CommandExecuteTimeoutInSeconds", 60);
            }
        }
        public IACNode GetNode()
        {
            return processorNode.CloneNode(true);
        }
        public void Dispose()
        {
            if (processorNode != null)
            {
                processorNode.Dispose();
            }
        }
    }
}
