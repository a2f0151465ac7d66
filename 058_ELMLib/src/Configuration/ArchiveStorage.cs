/*
 * Holds a snapshot of archive-storage settings taken from two config-server branches. The
 * long-term active-storage node supplies the account name and password. The audit-archive
 * common-settings node supplies the custom-account flag, the path and the retention period.
 * GetActiveStorageSettings retrieves both nodes and hands them to the constructor, which keeps
 * copies, and then disposes the retrieved originals when its using blocks end. An instance
 * therefore owns only its copies and must be disposed to release them.
 */
using Ellavan.AuditCore;
using System;

namespace ELMLib.Configuration
{
    public class ArchiveStorage : IDisposable
    {
        readonly IACNode mRootLongTermStorageActiveStorageNode;
        readonly IACNode mRootCommonSettingsAuditArchiveNode;
        public ArchiveStorage(
            IACNode rootLongTermStorageActiveStorageNode,
            IACNode rootCommonSettingsAuditArchiveNode)
        {
            // The copies made with CloneNode(true) stay usable after GetActiveStorageSettings
            // disposes the retrieved nodes. A null argument throws here.
            this.mRootLongTermStorageActiveStorageNode = rootLongTermStorageActiveStorageNode.CloneNode(true);
            this.mRootCommonSettingsAuditArchiveNode = rootCommonSettingsAuditArchiveNode.CloneNode(true);
        }

        public string Password
        {
            // Each property reads its attribute from the stored node on every access; nothing is
            // cached.
            get { return mRootLongTermStorageActiveStorageNode.GetAttributeString("Password"); }
        }

        public string Account
        {
            get { return mRootLongTermStorageActiveStorageNode.GetAttributeString("Username"); }
        }

        public bool UseCustomAccount
        {
            get { return mRootCommonSettingsAuditArchiveNode.GetAttributeBool("UseCustomAccount"); }
        }

        public string Path
        {
            get { return mRootCommonSettingsAuditArchiveNode.GetAttributeString("Path"); }
        }

        public int RetentionPeriodForAuditedData
        {
            get { return mRootCommonSettingsAuditArchiveNode.GetAttributeInt32("RetentionPeriodForAuditedData"); }
        }
        public static ArchiveStorage GetActiveStorageSettings()
        {
            var configServer = ConfigServerFactory.GetInstance();

            // Both nodes are disposed once the constructor has copied them. The returned instance
            // never refers to them.
            using (var rootLongTermStorageActiveStorageNode = configServer.RetrieveByPath("System/LongTermStorage/ActiveStorage"))
            using (var rootCommonSettingsAuditArchiveNode = configServer.RetrieveByPath("System/Ellavan_Auditor/Common Settings/AuditArchive"))
                return new ELMLib.Configuration.ArchiveStorage(rootLongTermStorageActiveStorageNode, rootCommonSettingsAuditArchiveNode);
        }

        public void Dispose()
        {
            // The null-conditional calls let Dispose run without error on a field that is null.
            this.mRootLongTermStorageActiveStorageNode?.Dispose();
            this.mRootCommonSettingsAuditArchiveNode?.Dispose();
        }
    }
}
