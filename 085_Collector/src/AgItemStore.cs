/*
 * Persists AgItem records as one XML document of type AgItems, supplying the file name, store
 * name, serializer and the load and save steps that FileBackedStore calls under its lock. Each
 * read rebuilds a dictionary keyed by ItemKey from the file, and each save writes the whole
 * collection back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.SQLA.Collector.Configuration.Host.Common;
using Ellavan.SQLA.Common.Helpers;

internal sealed class AgItemStore : FileBackedStore<AgItem>
{
    public AgItemStore(string rootPath)
        : base(rootPath)
    {
    }

    protected override string GetFileName()
    {
        return StringTable.Get(-128508972);
    }

    protected override string GetStoreName()
    {
        return StringTable.Get(-128509020);
    }

    protected override XmlSerializer CreateSerializer()
    {
        return new XmlSerializer(typeof(AgItems));
    }

    protected override IDictionary<ItemKey, AgItem> GetItemMap()
    {
        var items = new Dictionary<ItemKey, AgItem>();
        if (File.Exists(FilePath))
        {
            var item = FileHelper.Load<AgItems>(FilePath, Serializer, () => new AgItems());
            foreach (var agentItem in item.Items)
            {
                // Dictionary.Add throws if the file holds two items with the same ItemKey.
                items.Add(agentItem.ItemKey, agentItem);
            }
        }
        return items;
    }

    protected override void SaveItems(IEnumerable<AgItem> items)
    {
        var serializableItems = new AgItems { Items = items.ToList() };
        // The target subfolder may not exist on first save, so it is created before writing.
        if (!Directory.Exists(Path.GetDirectoryName(FilePath)))
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        FileHelper.Save(FilePath, Serializer, serializableItems);
    }
}
