using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.DataClassification
{
    /// <summary>
    /// The servers a collection leaves out of data classification, by name in any case.
    /// </summary>
    public sealed class DataClassificationOmit
    {
        private readonly HashSet<string> servers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public void AddServer(string serverName)
        {
            servers.Add(serverName);
        }

        public bool IsOmitServer(string serverName)
        {
            return servers.Contains(serverName);
        }
    }
}
