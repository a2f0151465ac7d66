using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator.IDataCollectionCommandManagerInternals
{
    internal static class IDataCollectionCommandManagerConfigServerInternals
    {
        /// <summary>
        /// Deletes from the store the unit node of each given id under the command container, with
        /// the commands below it; ids without a node are skipped.
        /// </summary>
        public static void Remove(IConfigServer configServer, IACNode commandContainerNode, IEnumerable<Guid> hosts)
        {
            try
            {
                foreach (var host in hosts)
                {
                    var hostNode = commandContainerNode.CheckChildByName(host.ToString());
                    if (hostNode != null)
                    {
                        configServer.DeleteByPath(hostNode.Path);
                    }
                }
            }
            catch (Hrx e)
            {
                ConfigStoreException.Throw(e);
            }
        }
    }
}
