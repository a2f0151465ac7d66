/*
 * Reads the short-term archive Path from
 * System/LongTermStorage/ActiveStorage/UseActiveStorage/ShortTermArchive. Unlike ArchiveStorage,
 * the node is stored as passed, not copied. The instance owns that node, so disposing the instance
 * disposes it.
 */
using Ellavan.AuditCore;
using System;

namespace ELMLib.Configuration
{
    public class ShortTermArchive : IDisposable
    {
        readonly IACNode mRootLongTermStorageNode;

        public ShortTermArchive(IACNode node)        
        {
            mRootLongTermStorageNode = node;
        }

        public string Path
        {
            get
            {
                // The attribute is read from the node on every access.
                return mRootLongTermStorageNode.GetAttributeString("Path");
            }
        }

        public static ShortTermArchive GetShortTermArchiveSettings()
        {
            var configServer = ConfigServerFactory.GetInstance();
            // The retrieved node is handed straight to the instance and not disposed here, so
            // callers must dispose the returned object.
            return new ShortTermArchive(configServer.RetrieveByPath("System/LongTermStorage/ActiveStorage/UseActiveStorage/ShortTermArchive"));
        }

        public void Dispose()
        {
            this.mRootLongTermStorageNode?.Dispose();
        }
    }
}
