using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace FSCRLib.SQLiteWrappers
{
    public class DbConnectionSettings
    {
        private string filePath;
        private bool sharedCache = true;
        private string fileMode = v.mv(912330560);
        private Dictionary<string, string> pragmas = new Dictionary<string, string>();

        public DbConnectionSettings(string filePath)
        {
            this.filePath = filePath;
            pragmas.Add(v.mv(912388315), v.mv(912330570));
            pragmas.Add(v.mv(912388347), v.mv(912388284));
            pragmas.Add(v.mv(912388452), v.mv(912330620));
            pragmas.Add(v.mv(912388248), v.mv(912388277));
        }

        private string BuildConnectionString(string path)
        {
            // Paths starting with this prefix take a separate route. The prefix is added once more
            // in front and only DataSource is set, so sharedCache and fileMode are not used.
            if (path.StartsWith(v.mv(912381646)))
            {
                SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                builder.DataSource = string.Concat(v.mv(912381646), path);
                return builder.ConnectionString;
            }

            string cacheMode;
            if (sharedCache)
            {
                cacheMode = v.mv(912330556);
            }
            else
            {
                cacheMode = v.mv(912330510);
            }

            // Every other path is formatted from its absolute URI, the file mode and the cache
            // mode chosen above.
            return string.Format(v.mv(912330595), ToAbsoluteUri(path), fileMode, cacheMode);
        }

        private static string ToAbsoluteUri(string path)
        {
            // System.Uri throws UriFormatException for a relative path, so a path without the
            // prefix must be absolute.
            return new Uri(path).AbsoluteUri;
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
        }

        public bool SharedCache
        {
            get
            {
                return sharedCache;
            }
            set
            {
                sharedCache = value;
            }
        }

        public string FileMode
        {
            get
            {
                return fileMode;
            }
            set
            {
                fileMode = value;
            }
        }

        public void SetPragma(string pragmaName, string pragmaValue)
        {
            pragmas[pragmaName] = pragmaValue;
        }

        public IDictionary<string, string> PragmaList
        {
            get
            {
                // Returns a new dictionary on each read, so a caller's edits do not reach these
                // settings. Changes must go through SetPragma.
                return new Dictionary<string, string>(pragmas);
            }
        }

        public string ConnString
        {
            get
            {
                return BuildConnectionString(filePath);
            }
        }

        public DbConnectionSettings Clone()
        {
            DbConnectionSettings clone = (DbConnectionSettings)MemberwiseClone();
            clone.pragmas = new Dictionary<string, string>(PragmaList);
            return clone;
        }
    }
}
