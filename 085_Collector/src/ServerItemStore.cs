/*
 * Persists ServerItem records to one XML file under the root path as a SqlaItems document, and
 * loads them back into a map keyed by ItemKey for the base store.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.SQLA.Collector.Configuration.Host.Common;
using Ellavan.SQLA.Common.Helpers;

internal sealed class ServerItemStore : FileBackedStore<ServerItem>
{
    public ServerItemStore(string rootPath)
        : base(rootPath)
    {
    }

    protected override string GetFileName()
    {
        return StringTable.jk(-128511865);
    }

    protected override string GetStoreName()
    {
        return StringTable.jk(-128511855);
    }

    protected override XmlSerializer CreateSerializer()
    {
        return new XmlSerializer(typeof(SqlaItems));
    }

    protected override IDictionary<ItemKey, ServerItem> GetItemMap()
    {
        Dictionary<ItemKey, ServerItem> itemMap = new Dictionary<ItemKey, ServerItem>();
        // Without the file the map comes back empty.
        if (File.Exists(FilePath))
        {
            SqlaItems loaded = FileHelper.Load<SqlaItems>(FilePath, Serializer, () => new SqlaItems());
            foreach (ServerItem item in loaded.Items)
            {
                // ItemKey equality ignores case in ItemValue, so two items whose values differ
                // only in case collide here and Add throws.
                itemMap.Add(item.ItemKey, item);
            }
        }
        return itemMap;
    }

    protected override void SaveItems(IEnumerable<ServerItem> items)
    {
        SqlaItems data = new SqlaItems { Items = items.ToList() };
        // The directory is created first, so saving under a new root path does not fail for lack
        // of the folder.
        if (!Directory.Exists(Path.GetDirectoryName(FilePath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        }
        FileHelper.Save<SqlaItems>(FilePath, Serializer, data);
    }
}
