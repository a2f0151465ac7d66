using System;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.SQLA.Common
{
    /// <summary>
    /// The trace log folders configured for servers, one "server=folder" a line in
    /// tracelogpaths.txt beside the program (as the omit lists are kept); a server without one has
    /// its folder found on the server itself.
    /// </summary>
    public class PathsToTraceLogs
    {
        public const string PathsToTraceLogsName = "tracelogpaths.txt";

        private readonly Dictionary<string, string> paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public PathsToTraceLogs()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PathsToTraceLogsName))
        {
        }

        public PathsToTraceLogs(string fileName)
        {
            if (!File.Exists(fileName))
                return;
            foreach (string line in File.ReadAllLines(fileName))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                    paths[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }
        }

        public string GetPathByServer(string serverName)
        {
            string path;
            return serverName != null && paths.TryGetValue(serverName, out path) ? path : null;
        }
    }
}
