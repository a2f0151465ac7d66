/*
 * Wraps the configuration node that holds the audit archive storage settings, and normalizes that
 * node when it is constructed. Prepare renames the node to AuditArchive and writes a default only
 * for each attribute that is missing. The static factory loads the node from the config server by
 * path. GetNode hands out a CloneNode result for callers to store.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class AuditArchiveSettings : IACNodeCompatible, IDisposable
    {
        private IACNode settingsNode;
        /// <summary>
        /// Reads an attribute that Prepare guarantees exists, so a node that had no value returns
        /// the empty string written there.
        /// </summary>
        public string ArchivePath => settingsNode.GetAttributeString("ArchivePath");
        public AuditArchiveSettings(IACNode node)
        {
            settingsNode = node;
            // Runs before any property can be read, so ArchivePath and the other attributes are
            // present from the start.
            Prepare();
        }
        public static AuditArchiveSettings GetAuditArchiveSettings()
        {
            return new AuditArchiveSettings(ConfigServerFactory.GetInstance().RetrieveByPath("Configuration/AuditInserter/Storages/AuditArchive"));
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
        private void Prepare()
        {
            if (!settingsNode.Name.Equals("AuditArchive"))
            {
                settingsNode.Name = "AuditArchive";
            }
            // Existing attributes are left untouched, so a stored IsUsed of false survives and
            // only a missing one becomes true.
            if (settingsNode.CheckAttribute("IsUsed") == null)
            {
                settingsNode.SetAttribute("IsUsed", true);
            }
            if (settingsNode.CheckAttribute("ArchiveRetentionPeriodInDays") == null)
            {
                settingsNode.SetAttribute("ArchiveRetentionPeriodInDays", 0);
            }
            if (settingsNode.CheckAttribute("LifetimeLimitInDays") == null)
            {
                settingsNode.SetAttribute("LifetimeLimitInDays", 0);
            }
            if (settingsNode.CheckAttribute("ArchivePath") == null)
            {
                settingsNode.SetAttribute("ArchivePath", string.Empty);
            }
        }
    }
}
