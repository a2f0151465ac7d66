/*
 * Keeps numbered audit files named name_num_timestamp.audit in one directory as byte storages, and
 * hands out new ones under a system-wide named mutex. The constructor creates that mutex already
 * owned; only the process that creates it first loads the files already on disk into the old list.
 * CreateStorage picks the next free number by rescanning the directory and adds the storage to the
 * new list. Both lists are locked on themselves and emptied and disposed by Dispose, which then
 * releases and closes the mutex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ellavan.Common.AuditCore.AuditArchive.Storages;

public class ByteStorageManager : IStorageManager<byte[]>, IDisposable
{
  private readonly DirectoryInfo storageDirectory;
  private readonly IErrorHandler errorHandler;
  /// <summary>
  /// Captures the sequence number and first timestamp from a file name; GetNextStorageNumber and
  /// UpdateStoragesInfo both rely on those group names.
  /// </summary>
  private Regex fileNameRegex;
  private Mutex mutex;
  private string name;
  /// <summary>
  /// True only when the constructor's mutex was newly created, which with initiallyOwned also means
  /// this instance holds it until Dispose.
  /// </summary>
  private bool ownsMutex;
  private readonly bool enumerateLatestStoragesFirst;
  /// <summary>
  /// Storages created or rescanned by this instance, in insertion order; locked on itself.
  /// </summary>
  private ICollection<ByteFileStorage> newStorages;
  /// <summary>
  /// Files found at construction, filled only when ownsMutex is true.
  /// </summary>
  private ICollection<ByteFileStorage> oldStorages;

  public ByteStorageManager(
    string storagePath,
    string name,
    bool enumerateLatestStoragesFirst,
    IErrorHandler errorHandler)
  {
    if (storagePath == null)
      throw new ArgumentNullException("storagePath");
    if (name == null)
      throw new ArgumentNullException("name");
    if (errorHandler == null)
      throw new ArgumentNullException("errorHandler");
    this.name = name;
    this.errorHandler = errorHandler;
    this.enumerateLatestStoragesFirst = enumerateLatestStoragesFirst;
    this.storageDirectory = Directory.Exists(storagePath) ? new DirectoryInfo(storagePath) : Directory.CreateDirectory(storagePath);
    this.fileNameRegex = new Regex(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "^{0}_(?<num>\\d+)_(?<firstTimestamp>\\d+).audit$", (object) name));
    this.newStorages = (ICollection<ByteFileStorage>) new List<ByteFileStorage>();
    this.oldStorages = (ICollection<ByteFileStorage>) new List<ByteFileStorage>();
    // With name "audit" this is the mutex "Global\audit", which stays held while this instance
    // lives.
    this.mutex = ByteStorageManager.CreateGlobalMutex(name, out this.ownsMutex);
    if (!this.ownsMutex)
      return;
    this.GetNextStorageNumber(true);
  }

  public IDataStorage<byte[]> CreateStorage()
  {
    Mutex mutex = null;
    try
    {
      // The name passes through GetGlobalMutexName a second time, so for name "audit" this is
      // "Global\Global/audit", a different mutex from the constructor's. Created already owned, so
      // only an existing one needs WaitOne; the finally block releases it either way.
      mutex = ByteStorageManager.CreateGlobalMutex(this.GetMutexName(), out bool createdNew);
      if (!createdNew)
        mutex.WaitOne();
      lock (this.newStorages)
      {
        // The number comes from a directory rescan done under the mutex, so parallel creators do
        // not pick the same number while the mutex is held.
        ByteFileStorage storage = new ByteFileStorage(this.storageDirectory.FullName, this.name, this.GetNextStorageNumber(false), 0L, this.errorHandler);
        this.newStorages.Add(storage);
        return (IDataStorage<byte[]>) new ByteStorageManager.StorageWrapper<byte[]>((IDataStorage<byte[]>) storage);
      }
    }
    finally
    {
      if (mutex != null)
      {
        mutex.ReleaseMutex();
        mutex.Close();
      }
    }
  }

  private string GetMutexName() => $"Global\\{this.name}";

  /// <summary>
  /// Rescans the directory without loading anything, giving the number the next CreateStorage would
  /// use if no file appears meanwhile.
  /// </summary>
  public int GetNumForBuffer() => this.GetNextStorageNumber(false);

  /// <summary>
  /// Returns one more than the highest valid number on disk: files audit_3_… and audit_7_… give 8;
  /// an empty directory gives 0. With loadExisting, a file whose storage fails to open is reported
  /// and skipped, so its number is not counted.
  /// </summary>
  private int GetNextStorageNumber(bool loadExisting)
  {
    int nextNumber = 0;
    foreach (FileInfo file in this.storageDirectory.GetFiles(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "{0}_*_*.audit", (object) this.name), SearchOption.TopDirectoryOnly))
    {
      Match match = this.fileNameRegex.Match(file.Name);
      int number;
      long firstTimestamp;
      if (match.Success && int.TryParse(match.Groups["num"].Value, out number) && long.TryParse(match.Groups["firstTimestamp"].Value, out firstTimestamp))
      {
        if (loadExisting)
        {
          try
          {
            this.oldStorages.Add(new ByteFileStorage(this.storageDirectory.FullName, this.name, number, firstTimestamp, this.errorHandler));
          }
          catch (Exception ex)
          {
            this.errorHandler.HandleOpenStorageError(ex);
            continue;
          }
        }
        if (nextNumber <= number)
          nextNumber = number + 1;
      }
    }
    return nextNumber;
  }

  private static Mutex CreateGlobalMutex(string name, out bool createdNew)
  {
    // Backslashes in the name become '/' so the result stays a single name after the Global\
    // prefix.
    Mutex mutex = new Mutex(true, ByteStorageManager.GetGlobalMutexName(name), out createdNew);
    try
    {
      MutexSecurity mutexSecurity = new MutexSecurity();
      // Grants full control to the Everyone SID so processes under other accounts can open the
      // same mutex.
      MutexAccessRule rule = new MutexAccessRule((IdentityReference) new SecurityIdentifier(WellKnownSidType.WorldSid, (SecurityIdentifier) null), MutexRights.FullControl, AccessControlType.Allow);
      mutexSecurity.AddAccessRule(rule);
      mutex.SetAccessControl(mutexSecurity);
    }
    catch
    {
      // Where the rights cannot be set (Mono has no rights on named objects) the mutex is kept;
      // returned released and closed, it failed the caller's next WaitOne or ReleaseMutex.
    }
    return mutex;
  }

  private static string GetGlobalMutexName(string name) => $"Global\\{name.Replace('\\', '/')}";

  private IEnumerable<IDataStorage<byte[]>> EnumerateStorages(
    ICollection<ByteFileStorage> storageCollection)
  {
    lock (storageCollection)
    {
      // Copies the list so its order can be reversed without changing the stored collection.
      // Because this is an iterator, the lock is taken on the first MoveNext and held until the
      // loop ends or the enumerator is disposed.
      List<ByteFileStorage> list = new List<ByteFileStorage>((IEnumerable<ByteFileStorage>) storageCollection);
      if (this.enumerateLatestStoragesFirst)
        list.Reverse();
      foreach (IDataStorage<byte[]> dataStorage in list)
        yield return dataStorage;
    }
  }

  public IEnumerable<IDataStorage<byte[]>> GetOldStorage() => this.EnumerateStorages(this.oldStorages);

  public IEnumerable<IDataStorage<byte[]>> GetNewStorage() => this.EnumerateStorages(this.newStorages);

  /// <summary>
  /// The argument is cast to ByteFileStorage, so it must be an object the enumeration methods
  /// yield; the file is deleted before the list entry is removed.
  /// </summary>
  public bool RemoveOldStorage(IDataStorage<byte[]> storage)
  {
    lock (this.oldStorages)
    {
      storage.DeleteFile();
      return this.oldStorages.Remove((ByteFileStorage) storage);
    }
  }

  public bool RemoveNewStorage(IDataStorage<byte[]> storage)
  {
    lock (this.newStorages)
    {
      storage.DeleteFile();
      return this.newStorages.Remove((ByteFileStorage) storage);
    }
  }

  public void UpdateStoragesInfo()
  {
    // Rebuilds the new list from every matching file on disk, including ones also held in
    // oldStorages.
    IEnumerable<FileInfo> files = (IEnumerable<FileInfo>) this.storageDirectory.GetFiles(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "{0}_*_*.audit", (object) this.name), SearchOption.TopDirectoryOnly);
    lock (this.newStorages)
    {
      this.newStorages.Clear();
      foreach (FileInfo fileInfo in files)
      {
        System.Text.RegularExpressions.MatchCollection matchCollection = this.fileNameRegex.Matches(fileInfo.Name);
        if (matchCollection.Count > 0 && matchCollection[0].Success)
        {
          // int.Parse and long.Parse throw on values too large for their types, where
          // GetNextStorageNumber skips such files.
          ByteFileStorage byteFileStorage = new ByteFileStorage(fileInfo.Directory.FullName, this.name, int.Parse(matchCollection[0].Groups["num"].Value), long.Parse(matchCollection[0].Groups["firstTimestamp"].Value), this.errorHandler);
          this.newStorages.Add(byteFileStorage);
        }
      }
    }
  }

  public void Dispose()
  {
    ByteStorageManager.DisposeStorages(this.oldStorages, (object) this.oldStorages);
    ByteStorageManager.DisposeStorages(this.newStorages, (object) this.newStorages);
    // ReleaseMutex is called only when the constructor created and so owns the mutex.
    if (this.ownsMutex)
      this.mutex.ReleaseMutex();
    if (this.mutex == null)
      return;
    this.mutex.Close();
  }

  private static void DisposeStorages(ICollection<ByteFileStorage> storageCollection, object locker)
  {
    lock (locker)
    {
      // Iterates a copy because entries are removed from the collection inside the loop.
      foreach (ByteFileStorage byteFileStorage in new List<ByteFileStorage>((IEnumerable<ByteFileStorage>) storageCollection))
      {
        byteFileStorage.Dispose();
        storageCollection.Remove(byteFileStorage);
      }
    }
  }

  /// <summary>
  /// Forwards every call to the wrapped storage except Dispose, which does nothing, so a caller
  /// disposing the handed-out storage leaves the file open until the manager's Dispose.
  /// </summary>
  private sealed class StorageWrapper<T> : IDataStorage<T>, IDisposable
  {
    private readonly IDataStorage<T> storage;

    public StorageWrapper(IDataStorage<T> storage) => this.storage = storage;

    public void AddItem(T item) => this.storage.AddItem(item);

    public void AddItems(IEnumerable<T> items) => this.storage.AddItems(items);

    public IEnumerable<T> GetItems() => this.storage.GetItems();

    public void UpdateFile() => this.storage.UpdateFile();

    public void DeleteFile() => this.storage.DeleteFile();

    public void Dispose()
    {
    }
  }
}
