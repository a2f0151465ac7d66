/*
 * Describes sources of computer names: Active Directory domains and sites, and text files of
 * names. Domain and site sources share the abstract ADSource, which holds a name and a computer
 * type and defines equality by case-insensitive name, type and exact runtime class. Each of them
 * resolves its names on demand through another lookup: a container search for domains and a
 * directory query for sites. FilePathSource reads names from a text file, can cache them and can
 * keep the cache current with a file watcher until the path changes or CloseWatcherAndClearItems
 * is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using PrivaLio;

namespace sessioninterfaces.ComputerCollectionTypes
{
    [Serializable]
    // Необходим для определения домена
    public class ADDomainSource : ADSource
    {
        #region Constructors

        public ADDomainSource(string domainName, ComputerType type)
        {
            this.Name = domainName;
            this.ComputerType = type;
        }
        #endregion
        /// <summary>
        /// Appends the formatted computer-type suffix only when the helper returns a non-empty
        /// string for the type; otherwise the second format argument is an empty string.
        /// </summary>
        public override string ToStringEx()
        {
            string ctstr = ComputerTypeHelper.GetString(ComputerType);

            return string.Format(ResourceLoader.ResolveString(520471422), this.Name, (string.IsNullOrEmpty(ctstr) ? string.Empty : string.Format(ResourceLoader.ResolveString(520471381), ctstr)));
        }
        public override string SourceTypeName
        {
            get { return ResourceLoader.ResolveString(520471384); }
        }

        public override object Clone()
        {
            return new ADDomainSource(this.Name, this.ComputerType);
        }

        /// <summary>
        /// Treats the domain name as the canonical name of a container, so the domain is searched
        /// the same way a container would be, filtered by the same computer type; the result is
        /// copied into a new list.
        /// </summary>
        public override List<string> GetComputers()
        {
            ADContainerSource cc = new ADContainerSource();
            cc.CanonicalName = this.Name;
            cc.ComputerType = this.ComputerType;
            return new List<string>(cc.GetComputers());
        }
    }

    [Serializable]
    // Необходим для определения сайта Active Directory
    public class ADSiteSource : ADSource
    {
        #region Constructors
        public ADSiteSource(string siteName, ComputerType type)
        {
            this.Name = siteName;
            this.ComputerType = type;
        }
        #endregion
        public override string ToStringEx()
        {
            string ctstr = ComputerTypeHelper.GetString(ComputerType);

            return string.Format(ResourceLoader.ResolveString(520471720), this.Name, (string.IsNullOrEmpty(ctstr) ? string.Empty : string.Format(ResourceLoader.ResolveString(520471381), ctstr)));
        }
        public override object Clone()
        {
            return new ADSiteSource(this.Name, this.ComputerType);
        }

        /// <summary>
        /// Unlike the domain source, a site is resolved by a direct directory query by site name
        /// and computer type.
        /// </summary>
        public override List<string> GetComputers()
        {
            return ComputerDirectory.GetComputerNames(this.Name, this.ComputerType);
        }

        public override string SourceTypeName
        {
            get { return ResourceLoader.ResolveString(520471681); }
        }
    }

    /// <summary>
    /// Domain and site sources are told apart only by their runtime class, so each keeps its own
    /// Name and ComputerType here while GetComputers is left to each subclass.
    /// </summary>
    [Serializable]
    // Абстрактный класс "источника" компьютеров из домена Active Directory
    // Необходим для работы групповых операций только с компьютерами из тех же источников 
    public abstract class ADSource : SharedObjectSource
    {
        private string _name;
        private ComputerType _type;
        public abstract List<string> GetComputers();

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public ComputerType ComputerType
        {
            get { return this._type; }
            set { this._type = value; }
        }
        // Переопределение ToString()
        public override string ToString()
        {
            return this._name;
        }
        // Переопределение Equals(),  используется при групповом действии
        public override bool Equals(Object other)
        {
            // Requiring the exact same runtime class means a domain source and a site source with
            // the same name and type are never equal.
            if (other != null && other.GetType() == this.GetType())
            {
                ADSource os = (ADSource)other;
                return String.Equals(this.Name, os.Name, StringComparison.OrdinalIgnoreCase) && (this.ComputerType == os.ComputerType);
            }
            else
                return false;
        }
        // Переопределение GetHashCode(),  используется при групповом действии
        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals, so names differing only in case
            // ("CORP" and "corp") hash alike when their types match, keeping hash-based
            // collections consistent with Equals.
            StringComparer cmp = StringComparer.OrdinalIgnoreCase;
            return cmp.GetHashCode(this.Name) ^ (int)this._type;
        }
    }

    [Serializable]
    public class CelerraFileServerSource : WindowsFileServerSource
    {
        /// <summary>
        /// Returns an empty string, replacing the inherited type name.
        /// </summary>
        public override string SourceTypeName
        {
            get { return String.Empty; }
        }
    }

    [Serializable]
    public class FilePathSource : SharedObjectSource
    {
        /// <summary>
        /// Marked volatile because the watcher handlers replace or clear this reference from the
        /// watcher's event threads while GetItems may read it.
        /// </summary>
        private volatile List<string> _items = null;
        private FileSystemWatcher fsw = null;
        private string _path;

        public FilePathSource(string filePath)
        {
            this._path = filePath;
        }

        public string Path
        {
            get { return this._path; }
            set
            {
                // Drops the watcher and cache so a list read from the old file is never returned
                // for the new path.
                _path = value;
                CloseWatcherAndClearItems();
            }
        }
        // Переопределение ToString()
        public override string ToString()
        {
            return this._path;
        }

        // Переопределение ToStringEx()
        public override string ToStringEx()
        {
            return System.IO.Path.GetFileName(this._path);
        }

        // Метод, предоставляющий копию данного объекта. Тип - object
        public override object Clone()
        {
            // The copy gets only the path; it starts with no cached items and no watcher.
            return new FilePathSource(this.Path);
        }
        // Переопределение Equals(),  используется при групповом действии
        public override bool Equals(Object other)
        {
            if (other != null && other.GetType() == this.GetType())
            {
                FilePathSource os = (FilePathSource)other;
                return String.Equals(os.Path, this.Path, StringComparison.OrdinalIgnoreCase);
            }
            else
                return false;
        }

        // Переопределение GetHashCode(),  используется при групповом действии
        public override int GetHashCode()
        {
            StringComparer cmp = StringComparer.OrdinalIgnoreCase;
            return cmp.GetHashCode(this._path);
        }

        /// <summary>
        /// With readOnce the list is read once and kept until the watcher or a path change resets
        /// it; without it the file is reread on every call and no watcher is created. Both modes
        /// first throw FileNotFoundException if the file is missing.
        /// </summary>
        public List<string> GetItems(bool readOnce, bool enableWatching)
        {
            CheckPathExists();
            if (readOnce)
            {
                if (_items == null)
                    _items = ReadItems(_path);

                // The watcher is created only once per cached session and observes just this file
                // name in its folder.
                if (enableWatching && fsw == null)
                {
                    string folder = System.IO.Path.GetDirectoryName(_path);
                    string filename = System.IO.Path.GetFileName(_path);
                    fsw = new FileSystemWatcher(folder, filename);
                    fsw.IncludeSubdirectories = false;
                    fsw.Created += new FileSystemEventHandler(fsw_Created);
                    fsw.Deleted += new FileSystemEventHandler(fsw_Deleted);
                    // Changes and re-creation both reload the whole file; deletion only clears the
                    // cache, so the next GetItems rereads the file or throws if it is still
                    // missing.
                    fsw.Changed += new FileSystemEventHandler(fsw_Created);
                    fsw.EnableRaisingEvents = true;
                }
                return _items;
            }
            else
                return ReadItems(_path);
        }

        private void CheckPathExists()
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException();
        }

        /// <summary>
        /// Returns an empty list rather than failing if the file disappears between the existence
        /// check and this read.
        /// </summary>
        private List<string> ReadItems(string fpath)
        {
            List<string> file_items = new List<string>();
            if (System.IO.File.Exists(fpath))
            {
                foreach (string line in System.IO.File.ReadAllLines(fpath))
                {
                    string l = line.Trim();
                    if (string.IsNullOrEmpty(l))
                        continue;
                    // Lines matching the resolved pattern are skipped before any comment
                    // stripping.
                    if (Regex.IsMatch(l, ResourceLoader.ResolveString(520472228)))
                        continue;
                    // Keeps only the text before the first '#'; for example "host1 # note" splits
                    // into "host1 " and " note" and yields "host1".
                    l = l.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                    if (string.IsNullOrEmpty(l))
                        continue;
                    // Drops repeats with case-sensitive string equality, keeping the first
                    // occurrence and the file order.
                    if (file_items.Contains(l))
                        continue;
                    file_items.Add(l);
                }
            }
            return file_items;
        }

        private void fsw_Deleted(object sender, FileSystemEventArgs e)
        {
            _items = null;
        }

        private void fsw_Created(object sender, FileSystemEventArgs e)
        {
            // Reloads with a separate text loader rather than ReadItems, so the blank, pattern and
            // '#' filtering above is not applied to the reloaded list.
            _items = AD_Utils.LoadTxtToList(this._path);
        }

        public void CloseWatcherAndClearItems()
        {
            if (fsw != null)
            {
                // Events are turned off before disposal, and the field is cleared so a later
                // GetItems with watching enabled creates a fresh watcher.
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
                fsw = null;
            }
            _items = null;
        }

        public override string SourceTypeName
        {
            get { return ResourceLoader.ResolveString(520472234); }
        }
    }
}
