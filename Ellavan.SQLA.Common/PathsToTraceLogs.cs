using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Common
{
    /// <summary>
    /// The trace log folders known for the servers of one snapshot run; a server without one has
    /// its folder found on the server itself.
    /// </summary>
    public class PathsToTraceLogs
    {
        private readonly Dictionary<string, string> paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string GetPathByServer(string serverName)
        {
            string path;
            return serverName != null && paths.TryGetValue(serverName, out path) ? path : null;
        }
    }
}
