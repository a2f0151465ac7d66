/*
 * Wraps the events trace settings node and exposes MaxRolloverFiles and MaxFileSize as unsigned
 * attributes. Construction renames the node to EventsTraceSettings and adds defaults of 6 and 100
 * for attributes that are absent, leaving present values alone. GetNode returns a CloneNode
 * result.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class EventsTraceSettings : IACNodeCompatible, IDisposable
    {
        private IACNode settingsNode;
        public uint MaxRolloverFiles
        {
            get
            {
                // Read as an unsigned 32-bit value. Prepare makes sure the attribute exists before
                // any read.
                return settingsNode.GetAttributeUInt32("MaxRolloverFiles");
            }
            set
            {
                settingsNode.SetAttribute("MaxRolloverFiles", value);
            }
        }
        public uint MaxFileSize
        {
            get
            {
                return settingsNode.GetAttributeUInt32("MaxFileSize");
            }
            set
            {
                settingsNode.SetAttribute("MaxFileSize", value);
            }
        }
        public EventsTraceSettings(IACNode node)
        {
            settingsNode = node;
            Prepare();
        }
        private void Prepare()
        {
            // String.Equals compares ordinally and case-sensitively, so a node named
            // eventstracesettings is renamed too.
            if (!settingsNode.Name.Equals("EventsTraceSettings"))
            {
                settingsNode.Name = "EventsTraceSettings";
            }
            if (settingsNode.CheckAttribute("MaxRolloverFiles") == null)
            {
                settingsNode.SetAttribute("MaxRolloverFiles", 6);
            }
            if (settingsNode.CheckAttribute("MaxFileSize") == null)
            {
                settingsNode.SetAttribute("MaxFileSize", 100);
            }
        }
        public IACNode GetNode()
        {
            return settingsNode.CloneNode(true);
        }
        public void Dispose()
        {
            if (settingsNode != null)
            {
                settingsNode.Dispose();
            }
        }
    }
}
