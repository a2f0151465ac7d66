/*
 * Tracks storages kept as text files in one directory, found by the name form
 * sequence-size-name.txt, in two lists. Files already on disk when the manager is built go to the
 * old list in ascending sequence order. Storages created later go to the new list, each with the
 * next sequence number. Callers read either list through GetOldStorage or GetNewStorage, which
 * return either a copied snapshot or a lazy walk that locks the list at each step. Each list is
 * locked on the list object itself, and Dispose disposes and empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;
using System.Globalization;
using Ellavan.Common.AuditCore.AuditArchive.Storages;

namespace SCMLib.Storage
{
    /// <summary>
    /// The debugger shows the name, both list counts and the full directory path instead of the
    /// type name.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
    public class GenericStorageManager<T> : IStorageManager<T>, IDisposable
    {
        readonly DirectoryInfo _storageDir;
        readonly IErrorHandler _errorHandler;
        ITextLineSerilaizer<T> _serializer;
        Regex _genericFileNamePattern;
        string _name;
        /// <summary>
        /// Storages created during this run, in creation order, so also in ascending sequence
        /// order.
        /// </summary>
        LinkedList<IDataStorage<T>> _bufNew;
        /// <summary>
        /// Storages found on disk at construction, ordered oldest (lowest sequence) to newest.
        /// </summary>
        LinkedList<IDataStorage<T>> _bufOld;
        /// <summary>
        /// Highest sequence number seen on disk or issued so far; it only grows.
        /// </summary>
        int _seqNo;
        bool _enumLatestFirst;
        bool _forbidParallelReadWrite;

        public GenericStorageManager(string storagePath, string name, bool enumerateLatestStoragesFirst, ITextLineSerilaizer<T> itls, IErrorHandler errorHandler)
        {
            if (storagePath == null)
                throw new ArgumentNullException(nameof(storagePath));
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (errorHandler == null)
                throw new ArgumentNullException(nameof(errorHandler));

            _name = name;
            _errorHandler = errorHandler;
            _serializer = itls;
            EnumerateLatestStoragesFirst = enumerateLatestStoragesFirst;
            // A missing directory is created, so a first run starts with an empty old list.
            _storageDir = Directory.Exists(storagePath) ? new DirectoryInfo(storagePath) : Directory.CreateDirectory(storagePath);
            // Groups 1 and 2 capture the sequence and size parts; with name "audit", the file
            // "12-340-audit.txt" gives 12 and 340. The name goes into the pattern as given.
            _genericFileNamePattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"^(\d+)-(\d+)-{0}\.txt$", name));
            _bufNew = new LinkedList<IDataStorage<T>>();
            _bufOld = new LinkedList<IDataStorage<T>>();
            // Must come last, since loading uses the pattern, both lists, the serializer and the
            // error handler set above.
            LoadStorageList();
        }

        public string DebuggerDisplay => string.Format(@"Name = {0}, NewBuf = {1}, OldBuff = {2}, Directory = {3}", _name, _bufNew.Count, _bufOld.Count, _storageDir.FullName);

        public bool EnumerateLatestStoragesFirst {
            get => _enumLatestFirst;
            set { _enumLatestFirst = value; }
        }

        /// <summary>
        /// When true, enumeration walks the live list node by node instead of copying it first.
        /// </summary>
        public bool DisableParallelReadWrite {
            get => _forbidParallelReadWrite;
            set { _forbidParallelReadWrite = value; }
        }

        public int BufferCount => _bufNew.Count;

        public IDataStorage<T> CreateStorage()
        {
            // The increment and the add share one lock, so concurrent calls get distinct numbers
            // and the list order matches the number order.
            lock (_bufNew)
            {
                // A new storage gets size 0 here, where loaded storages take their size from the
                // file name.
                GenericFileStorage<T> gfs = new GenericFileStorage<T>(_storageDir.FullName, _name, ++_seqNo, 0, _serializer, _errorHandler);
                _bufNew.AddLast(gfs);
                return gfs;
            }
        }

        static Mutex TakeExclusiveNameMutex(string name, out bool createdNew)
        {
            Mutex mtx = new Mutex(true, MutexBaseName(name), out createdNew);
            try
            {
                MutexSecurity ms = new MutexSecurity();
                MutexAccessRule mar = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl, AccessControlType.Allow);
                ms.AddAccessRule(mar);
                mtx.SetAccessControl(ms);
            }
            catch (Exception)
            {
                if (createdNew)
                    mtx.ReleaseMutex();
                mtx.Close();
            }
            return mtx;
        }

        static string MutexBaseName(string name)
        {
            return @"Global\" + name.Replace(@"\", @"_");
        }

        void LoadStorageList()
        {
            SortedDictionary<int, GenericFileStorage<T>> sorted = new SortedDictionary<int, GenericFileStorage<T>>();
            // The wildcard only narrows the listing; the regex then keeps names whose first two
            // parts are all digits. A number too large for int or long fails TryParse, and that
            // file is ignored.
            foreach (FileInfo fi in _storageDir.GetFiles(string.Format(CultureInfo.InvariantCulture, @"*-{0}.txt", _name), SearchOption.TopDirectoryOnly))
            {
                Match match = _genericFileNamePattern.Match(fi.Name);
                if (match.Success &&
                    int.TryParse(match.Groups[1].Value, out int seq) &&
                    long.TryParse(match.Groups[2].Value, out long sz))
                {
                    try
                    {
                        // A second file with the same sequence number makes Add throw, and that
                        // goes to the error handler the same way as a failed open.
                        sorted.Add(seq, new GenericFileStorage<T>(_storageDir.FullName, _name, seq, sz, _serializer, _errorHandler));
                    }
                    catch (Exception ex)
                    {
                        _errorHandler.HandleOpenStorageError(ex);
                    }
                    // The highest sequence seen is kept even when opening that file failed, so
                    // CreateStorage never reuses a number already on disk. Example: files 3-10-x.txt
                    // and 7-0-x.txt leave _seqNo at 7 and the next storage is number 8.
                    if (seq > _seqNo)
                        _seqNo = seq;
                }
            }
            // SortedDictionary yields keys in ascending order, so _bufOld ends up oldest first
            // regardless of the directory listing order.
            foreach (KeyValuePair<int, GenericFileStorage<T>> pr in sorted)
                lock (_bufOld)
                    _bufOld.AddLast(pr.Value);
        }

        IEnumerable<IDataStorage<T>> EnumStorages(LinkedList<IDataStorage<T>> buf)
        {
            if (!DisableParallelReadWrite)
            {
                // The copy is taken under the lock, so later adds or removes do not change what
                // the caller sees. The direction is fixed when this method is called.
                lock (buf)
                {
                    List<IDataStorage<T>> lst = new List<IDataStorage<T>>(buf);
                    if (EnumerateLatestStoragesFirst)
                        lst.Reverse();
                    return lst;
                }
            }
            else
            {
                return EnumerateLinkedList(buf);
            }
        }

        /// <summary>
        /// The body runs lazily, one step per MoveNext, and holds the lock only long enough to move
        /// one node. Writers can therefore change the list between items, and the direction flag is
        /// read again at every step. The first step starts at Last or First, and the walk ends when
        /// the node becomes null, which is at once for an empty list.
        /// </summary>
        IEnumerable<IDataStorage<T>> EnumerateLinkedList(LinkedList<IDataStorage<T>> srcList)
        {
            LinkedListNode<IDataStorage<T>> node = null;
            IDataStorage<T> gfs = null;
            while (true)
            {
                lock (srcList)
                {
                    if (node != null)
                        node = EnumerateLatestStoragesFirst ? node.Previous : node.Next;
                    else if (srcList.Count > 0)
                        node = EnumerateLatestStoragesFirst ? srcList.Last : srcList.First;
                    if (node != null)
                        gfs = node.Value;
                }
                if (node == null)
                    yield break;
                yield return gfs;
            }
        }

        public IEnumerable<IDataStorage<T>> GetOldStorage()
        {
            return EnumStorages(_bufOld);
        }

        public IEnumerable<IDataStorage<T>> GetNewStorage()
        {
            return EnumStorages(_bufNew);
        }

        /// <summary>
        /// The file is deleted even when the storage is not in the list; the result only tells
        /// whether it was removed from the list.
        /// </summary>
        public bool RemoveOldStorage(IDataStorage<T> storage)
        {
            lock (_bufOld)
            {
                storage.DeleteFile();
                return _bufOld.Remove(storage);
            }
        }

        public bool RemoveNewStorage(IDataStorage<T> storage)
        {
            lock (_bufNew)
            {
                storage.DeleteFile();
                return _bufNew.Remove(storage);
            }
        }

        public void Dispose()
        {
            // Each list is passed as its own lock object, matching the locks the other methods
            // take.
            DisposeStorages(_bufOld, _bufOld);
            DisposeStorages(_bufNew, _bufNew);
        }

        static void DisposeStorages(ICollection<IDataStorage<T>> storages, object objForLock)
        {
            lock (objForLock)
            {
                // The loop runs over a copy, because removing items from a collection inside a
                // foreach over that same collection would throw.
                foreach (IDataStorage<T> gds in new List<IDataStorage<T>>(storages))
                {
                    gds.Dispose();
                    storages.Remove(gds);
                }
            }
        }

        sealed class GenericStorageProxy<T1> : IDataStorage<T1>
        {
            readonly IDataStorage<T1> _target;
            public GenericStorageProxy(IDataStorage<T1> target)
            {
                _target = target;
            }

            public void AddItem(T1 item)
            {
                _target.AddItem(item);
            }

            public void AddItems(IEnumerable<T1> items)
            {
                _target.AddItems(items);
            }

            public IEnumerable<T1> GetItems()
            {
                return _target.GetItems();
            }

            public void UpdateFile()
            {
                _target.UpdateFile();
            }

            public void DeleteFile()
            {
                _target.DeleteFile();
            }

            public void Dispose() { }
        }
    }

    /// <summary>
    /// Fixes the item type to byte arrays and supplies the UTF-8 text serializer, so each item is
    /// stored as one line of text.
    /// </summary>
    public class NodeStringStorageManager : GenericStorageManager<byte[]>
    {
        public NodeStringStorageManager(string storagePath, string name, bool enumerateLatestStoragesFirst, IErrorHandler errorHandler)
            : base(storagePath, name, enumerateLatestStoragesFirst, new NodeStringTextLineSerializer(), errorHandler)
        {
        }

        sealed class NodeStringTextLineSerializer : ITextLineSerilaizer<byte[]>
        {
            /// <summary>
            /// Each stored line comes back as its UTF-8 bytes.
            /// </summary>
            public byte[] Deserialize(string itemData)
            {
                return System.Text.Encoding.UTF8.GetBytes(itemData);
            }

            public string Serialize(byte[] item)
            {
                // Byte sequences that are not valid UTF-8 are decoded with replacement characters,
                // so such items do not come back byte for byte.
                return System.Text.Encoding.UTF8.GetString(item);
            }
        }
    }
}
