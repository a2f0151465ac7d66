using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.AuditCore;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// What a container's analysis leaves out: the children of
    /// /ManagedObjects/{container}/AuditedSystems/{audited system}/OmitDataList, each with What (the
    /// object or attribute name) and ObjectType.
    /// </summary>
    public class OmitListManager
    {
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public void Load(Guid containerId, Guid auditSystemId)
        {
            entries.Clear();
            string path = string.Format("/ManagedObjects/{0}/AuditedSystems/{1}/OmitDataList", containerId, auditSystemId);
            using (IACNode list = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(path))
            {
                for (uint i = 0; list != null && i < list.GetChildCount(); i++)
                {
                    IACNode entry = list.GetChildByIndex(i);
                    entries.Add(new KeyValuePair<string, string>(entry.GetAttributeString("What", string.Empty), entry.GetAttributeString("ObjectType", string.Empty)));
                }
            }
            Trace.TraceInformation("{0} omit list entries for container {1}", entries.Count, containerId);
        }

        /// <summary>True when the name is omitted for objects of that type (an entry without a type omits it for all).</summary>
        public bool IsOmitted(string name, string objectType)
        {
            return entries.Exists(e => string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase)
                && (e.Value.Length == 0 || string.Equals(e.Value, objectType, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
