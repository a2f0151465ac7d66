/*
 * Base class for item collections persisted to a single XML file under a fixed subfolder of a root
 * path. Derived classes supply the file and store names, the serializer, and the loading and
 * saving of the whole item set. Every public operation takes one lock, reloads the full map from
 * disk through GetItemMap and changes it in memory. When it modifies anything, it rewrites the
 * file via SaveItems, so no item state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.SQLA.Collector.Common;
using Ellavan.SQLA.Collector.Configuration.Host.Common;
using Ellavan.SQLA.Common.Helpers;
using System.Diagnostics;

internal abstract class FileBackedStore<T> : IItemCollection<T> where T : IItemLocation
{
    protected readonly string FilePath;
    protected readonly XmlSerializer Serializer;
    private readonly object _lockObject = new object();
    protected abstract string GetFileName();
    protected abstract string GetStoreName();

    protected abstract XmlSerializer CreateSerializer();
    protected abstract IDictionary<ItemKey, T> GetItemMap();
    protected abstract void SaveItems(IEnumerable<T> items);

    protected FileBackedStore(string rootPath)
    {
        if (string.IsNullOrEmpty(rootPath))
            throw new ArgumentNullException("rootPath");
        var subFolder = Path.Combine(rootPath, StringTable.Get(-128510734));
        // GetFileName and CreateSerializer are virtual calls made from the constructor. Derived
        // overrides therefore run before the derived constructor body and must not depend on its
        // fields.
        FilePath = Path.Combine(subFolder, GetFileName());
        Serializer = CreateSerializer();
        Trace.TraceInformation(StringTable.Get(-128510777) + GetStoreName() + StringTable.Get(-128510769) + FilePath);
    }

    public void Clear()
    {
        lock (_lockObject)
        {
            var dbgContents = "";
            if (File.Exists(FilePath))
                dbgContents = File.ReadAllText(FilePath);
            Trace.TraceInformation(StringTable.Get(-128510777) + GetStoreName() + StringTable.Get(-128510795));
            // Writes the current file text, or an empty string when the file is absent, to the
            // trace.
            Trace.TraceInformation(dbgContents);
        }
    }

    public IEnumerable<T> GetItems()
    {
        lock (_lockObject)
        {
            var items = GetItemMap();
            // The values come from the map just loaded and are handed back after the lock is
            // released.
            return items.Values;
        }
    }

    public void Add(T item)
    {
        lock (_lockObject)
        {
            var items = GetItemMap();
            // A duplicate key is rejected with InvalidOperationException before anything is
            // written.
            if (items.ContainsKey(item.ItemKey))
                throw new InvalidOperationException(StringTable.Get(-128510846));
            items.Add(item.ItemKey, item);
            SaveItems(items.Values);
            Trace.TraceInformation(string.Format(StringTable.Get(-128510819), GetStoreName(), item));
        }
    }

    /// <summary>
    /// Replace an item that is already in collection.
    /// </summary>
    public void Remove(T item)
    {
        lock (_lockObject)
        {
            var items = GetItemMap();
            // Replaces the stored item that has the same key, logging the old item and then the
            // new one. An unknown key is ignored and nothing is saved.
            if (items.ContainsKey(item.ItemKey))
            {
                Trace.TraceInformation(string.Format(StringTable.Get(-128510602), GetStoreName(), items[item.ItemKey]));
                Trace.TraceInformation(string.Format(StringTable.Get(-128510626), GetStoreName(), item));
                items[item.ItemKey] = item;
                SaveItems(items.Values);
            }
        }
    }

    public void RemoveKeys(IEnumerable<ItemKey> itemKeys)
    {
        lock (_lockObject)
        {
            // itemKeys is enumerated more than once below, so convert to IList before
            IList<ItemKey> itemKeysList = itemKeys as IList<ItemKey> ?? itemKeys.ToList();
            // Empty input returns early without loading or rewriting the file.
            if (!itemKeysList.Any())
                return;
            var items = GetItemMap();
            foreach (var itemKey in itemKeysList)
            {
                if (items.ContainsKey(itemKey))
                {
                    items.Remove(itemKey);
                    Trace.TraceInformation(string.Format(StringTable.Get(-128510714), GetStoreName(), itemKey));
                }
            }
            // The file is rewritten even when none of the keys were present.
            SaveItems(items.Values);
        }
    }
}
