using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using Ellavan.AuditCore;

namespace Ellavan.Common.AuditCore.AuditArchive.Storages {

    /// <summary>
    /// The NodeFileStorage buffers of one folder, files named num_position_suffix.buf, kept as
    /// ByteStorageManager keeps its own: the first manager of a name (across processes, by a global
    /// mutex held until Dispose) takes the leftover files as old storages; new numbers are chosen
    /// under a second mutex.
    /// </summary>
    public sealed class NodeFileStorageManager : IStorageManager<IACNode>, IDisposable
    {
        private readonly DirectoryInfo storageDirectory;
        private readonly IErrorHandler errorHandler;
        private readonly Regex fileNameRegex;
        private readonly string name;
        private readonly string fileNameSuffix;
        private readonly bool enumerateLatestStoragesFirst;
        private readonly Mutex mutex;
        private readonly bool ownsMutex;
        private readonly List<NodeFileStorage> newStorages = new List<NodeFileStorage>();
        private readonly List<NodeFileStorage> oldStorages = new List<NodeFileStorage>();

        public NodeFileStorageManager(string storagePath, string name, IErrorHandler errorHandler, string fileNameSuffix, bool enumerateLatestStoragesFirst = false)
        {
            if (storagePath == null)
                throw new ArgumentNullException("storagePath");
            if (name == null)
                throw new ArgumentNullException("name");
            if (errorHandler == null)
                throw new ArgumentNullException("errorHandler");

            this.name = name;
            this.errorHandler = errorHandler;
            // Callers name the suffix after a folder ("Reading <plan>\<item>"): its separators
            // stay out of the file name.
            fileNameSuffix = fileNameSuffix.Replace('\\', '_').Replace('/', '_');
            this.fileNameSuffix = fileNameSuffix;
            this.enumerateLatestStoragesFirst = enumerateLatestStoragesFirst;
            storageDirectory = Directory.CreateDirectory(storagePath);
            fileNameRegex = new Regex("^(?<num>\\d+)_(?<position>\\d+)_" + Regex.Escape(fileNameSuffix) + "\\.buf$");

            mutex = CreateGlobalMutex(name, out ownsMutex);
            if (ownsMutex)
                GetNextStorageNumber(true);
        }

        public IDataStorage<IACNode> CreateStorage()
        {
            bool createdNew;
            using (var numberMutex = CreateGlobalMutex("Number " + name, out createdNew))
            {
                if (!createdNew)
                    numberMutex.WaitOne();
                try
                {
                    lock (newStorages)
                    {
                        var storage = new NodeFileStorage(storageDirectory.FullName, fileNameSuffix, GetNextStorageNumber(false), 0L, errorHandler);
                        newStorages.Add(storage);
                        return storage;
                    }
                }
                finally
                {
                    numberMutex.ReleaseMutex();
                }
            }
        }

        public IEnumerable<IDataStorage<IACNode>> GetOldStorage()
        {
            return EnumerateStorages(oldStorages);
        }

        public IEnumerable<IDataStorage<IACNode>> GetNewStorage()
        {
            return EnumerateStorages(newStorages);
        }

        public bool RemoveOldStorage(IDataStorage<IACNode> storage)
        {
            lock (oldStorages)
            {
                storage.DeleteFile();
                return oldStorages.Remove((NodeFileStorage)storage);
            }
        }

        public bool RemoveNewStorage(IDataStorage<IACNode> storage)
        {
            lock (newStorages)
            {
                storage.DeleteFile();
                return newStorages.Remove((NodeFileStorage)storage);
            }
        }

        public void Dispose()
        {
            DisposeStorages(oldStorages);
            DisposeStorages(newStorages);
            if (ownsMutex)
                mutex.ReleaseMutex();
            mutex.Close();
        }

        /// <summary>
        /// One more than the highest number on disk, or 0. With loadExisting the files found become
        /// the old storages, in number order, each resuming at the position its name carries.
        /// </summary>
        private int GetNextStorageNumber(bool loadExisting)
        {
            var found = new SortedDictionary<int, long>();
            foreach (var file in storageDirectory.GetFiles("*.buf", SearchOption.TopDirectoryOnly))
            {
                var match = fileNameRegex.Match(file.Name);
                int number;
                long position;
                if (match.Success && int.TryParse(match.Groups["num"].Value, out number) && long.TryParse(match.Groups["position"].Value, out position))
                    found[number] = position;
            }

            int nextNumber = 0;
            foreach (var file in found)
            {
                if (loadExisting)
                {
                    try
                    {
                        oldStorages.Add(new NodeFileStorage(storageDirectory.FullName, fileNameSuffix, file.Key, file.Value, errorHandler));
                    }
                    catch (Exception ex)
                    {
                        errorHandler.HandleOpenStorageError(ex);
                    }
                }
                nextNumber = file.Key + 1;
            }
            return nextNumber;
        }

        private IEnumerable<IDataStorage<IACNode>> EnumerateStorages(List<NodeFileStorage> storages)
        {
            lock (storages)
            {
                var list = new List<NodeFileStorage>(storages);
                if (enumerateLatestStoragesFirst)
                    list.Reverse();
                return list;
            }
        }

        private static void DisposeStorages(List<NodeFileStorage> storages)
        {
            lock (storages)
            {
                foreach (var storage in storages)
                    storage.Dispose();
                storages.Clear();
            }
        }

        /// <summary>
        /// Everyone may open the mutex; where the rights cannot be set (Mono has no rights on named
        /// objects) the mutex is kept as it is.
        /// </summary>
        private static Mutex CreateGlobalMutex(string name, out bool createdNew)
        {
            var mutex = new Mutex(true, "Global\\" + name.Replace('\\', '/'), out createdNew);
            try
            {
                var mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));
                mutex.SetAccessControl(mutexSecurity);
            }
            catch (Exception)
            {
            }
            return mutex;
        }
    }
}
