using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Common.SitLib.Management
{
    /// <summary>
    /// The collections whose audited system of the given collector has state-in-time enabled, read
    /// from the configuration server.
    /// </summary>
    internal static class SitCollections
    {
        public static List<SitCollection> Get(IConfigServer configServer, string collectorGuid)
        {
            var result = new List<SitCollection>();
            using (IACNode root = configServer.RetrieveByPath(CommonConfigStorePaths.ConfigurationRootName))
            using (IACNode moRoot = root?.CheckChildByName(CommonConfigStorePaths.ManagedObjectsRootName))
            {
                if (moRoot == null)
                    return result;
                foreach (var moNode in moRoot.ChildrenDict)
                {
                    using (IACNode mo = moNode.Value)
                    using (IACNode auditedSystems = mo.CheckChildByName(CommonConfigStorePaths.AuditedSystemsRootName))
                    using (IACNode collector = auditedSystems?.CheckChildByName(collectorGuid))
                    using (IACNode stateInTime = collector?.CheckChildByName(CommonConfigStorePaths.AuditedSystemStateInTimeNodeName))
                    {
                        IACNodeAttribute enabled = stateInTime?.CheckAttribute(CommonConfigStorePaths.AuditedSystemStateInTimeEnabledAttribute);
                        if (enabled == null || !enabled.GetBool() || !Guid.TryParse(mo.Name, out Guid id))
                            continue;
                        IACNodeAttribute name = mo.CheckAttribute(CommonConfigStorePaths.ManagedObjectNameAttribute);
                        result.Add(new SitCollection(id, name != null ? mo.GetAttributeString(CommonConfigStorePaths.ManagedObjectNameAttribute) : mo.Name));
                    }
                }
            }
            return result;
        }
    }
}
