using System.IO;
using PrivaLio;

namespace sessioninterfaces.Collection
{
    /// <summary>
    /// An element kept in a file of its own: the file name is the item's name and the contents
    /// are stored as XML.
    /// </summary>
    public class CollectionItem<T> : ICollectionItem<T>
    {
        private string name;
        private T item;

        /// <summary>
        /// A new item; nothing is written until Save.
        /// </summary>
        public CollectionItem(string name, T item)
        {
            this.name = name;
            this.item = item;
        }

        /// <summary>
        /// An item already stored under that file name; it is read at once.
        /// </summary>
        public CollectionItem(string name)
        {
            this.name = name;
            Load();
        }

        public string Name
        {
            get { return name; }
        }

        public T Item
        {
            get { return item; }
        }

        public void Load()
        {
            item = XmlUtility.XmlStr2Obj<T>(File.ReadAllText(name));
        }

        public void Save()
        {
            File.WriteAllText(name, XmlUtility.Obj2XmlStr(item));
        }

        public void Delete()
        {
            if (File.Exists(name))
                File.Delete(name);
        }
    }
}
