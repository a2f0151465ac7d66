/*
 * Holds the folders and items of a list as two separate collections plus a PageInfo string, and
 * both collections are non-null after construction or deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class ListItemCollection
    {
        public ListItemCollection()
        {
            ResetFolders();
            ResetItems();
        }

        /// <summary>
        /// this() runs first, so Folders and Items are already empty lists when Utils.Assign
        /// receives them along with the passed sequences.
        /// </summary>
        public ListItemCollection(IEnumerable<Folder> folders, IEnumerable<ListItem> items) : this()
        {
            Utils.Assign(Folders, folders);
            Utils.Assign(Items, items);
        }

        [DataMember]
        public ICollection<Folder> Folders { get; private set; }

        [DataMember]
        public ICollection<ListItem> Items { get; private set; }

        [DataMember]
        public string PageInfo { get; set; }

        private void ResetFolders()
        {
            Folders = new List<Folder>();
        }

        private void ResetItems()
        {
            Items = new List<ListItem>();
        }

        #region Evolution

        /// <summary>
        /// DataContractSerializer does not run constructors, so a null collection is replaced here
        /// with an empty list.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (Folders == null)
            {
                ResetFolders();
            }
            if (Items == null)
            {
                ResetItems();
            }
        }

        #endregion Evolution
    }
}
