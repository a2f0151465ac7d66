using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.SQLA.Library.TxtConfig
{
    /// <summary>
    /// The object paths left out of a snapshot and of the history, one a line in omitstorelist.txt
    /// beside the program (as the sibling products keep their omit lists); a path is omitted when it
    /// is a listed path or lies below one. Lines starting with '#' are comments.
    /// </summary>
    public class OmitStoreList
    {
        public const string OmitStoreListName = "omitstorelist.txt";

        private readonly List<string> paths;

        public OmitStoreList()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OmitStoreListName))
        {
        }

        public OmitStoreList(string fileName)
        {
            paths = File.Exists(fileName)
                ? File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList()
                : new List<string>();
        }

        public bool PathOmit(string path)
        {
            return path != null && paths.Any(p =>
                path.Equals(p, StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith(p.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase));
        }
    }
}
