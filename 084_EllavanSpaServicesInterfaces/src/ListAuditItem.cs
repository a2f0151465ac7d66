/*
 * Describes the auditing settings for one SharePoint list: its child list-item settings plus two
 * sets of monitored operations, one for list-level and one for item-level operations, each paired
 * with a filter. The default constructor and the deserialization hook both make sure all three
 * sets exist, so callers can fill them in place through read-only getters. The copy constructor
 * and Clone give a new item with its own sets. The ShouldSerialize methods let serializers skip
 * empty sets and also decide IsEmpty, and visitors of all three kinds reach a single Visit call.
 */
namespace Ellavan.Spa.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using Ellavan.Spa.Common;

    [Serializable]
    [DataContract]
    public class ListAuditItem : SharePointAuditItem, ICloneable<ListAuditItem>
    {
        #region Fields

        /// <summary>
        /// These fields are exposed only through read-only properties and are replaced only by the
        /// Reset methods, the copy constructor or deserialization.
        /// </summary>
        private HashSet<ListItemAuditItem> listItems;
        private HashSet<AuditOperationModel<ListAuditOperation, ListLevelListOperationFilters>> listAuditOperations;
        private HashSet<AuditOperationModel<ItemAuditOperation, ListLevelItemOperationFilters>> itemAuditOperations;

        #endregion


        #region Properties

        [DataMember]
        [XmlAttribute]
        public string ImageUrl
        {
            get;
            set;
        }

        [DataMember]
        public HashSet<ListItemAuditItem> ListItems
        {
            get
            {
                return this.listItems;
            }
        }

        [DataMember]
        [XmlArrayItem(ElementName = "Item")]
        public HashSet<AuditOperationModel<ListAuditOperation, ListLevelListOperationFilters>> ListAuditOperations
        {
            get
            {
                return this.listAuditOperations;
            }
        }

        [DataMember]
        [XmlArrayItem(ElementName = "Item")]
        public HashSet<AuditOperationModel<ItemAuditOperation, ListLevelItemOperationFilters>> ItemAuditOperations
        {
            get
            {
                return this.itemAuditOperations;
            }
        }


        #endregion


        #region Constructors and Destructor

        public ListAuditItem()
        {
            this.Init();
        }

        public ListAuditItem(ListAuditItem source)
            : base(source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Only the operation sets are created here; listItems is assigned directly from the
            // clone of the source's items below.
            this.InitOperations();

            this.ImageUrl = source.ImageUrl;

            this.listItems = source.ListItems.CloneWithItems();
            // The copy gets its own set instances, so adding or removing entries later leaves the
            // source's sets unchanged.
            this.ListAuditOperations.AddRange(source.ListAuditOperations);
            this.ItemAuditOperations.AddRange(source.ItemAuditOperations);
        }

        #endregion


        #region Methods

        public override void ClearMonitoredOperations()
        {
            base.ClearMonitoredOperations();

            // Only the operation sets are cleared; ListItems keeps its children, so the item can
            // still be non-empty afterwards.
            this.ItemAuditOperations.Clear();
            this.ListAuditOperations.Clear();
        }

        public override void Accept(IAuditItemVisitor visitor)
        {
            this.AcceptCore(visitor);
        }

        public override void AcceptMonitoringItemVisitor(IMonitoredAuditItemVisitor visitor)
        {
            this.AcceptCore(visitor);
        }

        public override void AcceptSharePointItemVisitor(ISharePointAuditItemVisitor visitor)
        {
            this.AcceptCore(visitor);
        }

        /// <summary>
        /// All three Accept overloads pass their visitor here, which compiles because each visitor
        /// interface converts to ISharePointAuditItemVisitor; a null visitor throws before any
        /// visit.
        /// </summary>
        private void AcceptCore(ISharePointAuditItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        #endregion


        #region Member initialization

        private void Init()
        {
            this.ResetListItems();
            this.InitOperations();
        }

        private void InitOperations()
        {
            this.ResetListAuditOperations();
            this.ResetItemAuditOperations();
        }

        #endregion

        /// <summary>
        /// True only when the base item is empty and all three sets have no entries; for example,
        /// one list item with no operations makes it false.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return base.IsEmpty &&
                       !this.ShouldSerializeListItems() &&
                       !this.ShouldSerializeListAuditOperations() &&
                       !this.ShouldSerializeItemAuditOperations();
            }
        }

        #region Conditional serialization

        /// <summary>
        /// Lets the serializer skip an empty set, and doubles as the emptiness test used by
        /// IsEmpty.
        /// </summary>
        public bool ShouldSerializeListItems()
        {
            return this.ListItems.Count > 0;
        }

        public void ResetListItems()
        {
            this.listItems = new HashSet<ListItemAuditItem>();
        }

        public bool ShouldSerializeListAuditOperations()
        {
            return this.ListAuditOperations.Count > 0;
        }

        public void ResetListAuditOperations()
        {
            this.listAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ListAuditOperation, ListLevelListOperationFilters>();
        }

        public bool ShouldSerializeItemAuditOperations()
        {
            return this.ItemAuditOperations.Count > 0;
        }

        public void ResetItemAuditOperations()
        {
            this.itemAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ItemAuditOperation, ListLevelItemOperationFilters>();
        }
        #endregion

        #region Deserialization
        /// <summary>
        /// Data contract and binary deserialization build the object without running the
        /// constructor, so the fields start null; this creates empty sets before members are read,
        /// so nothing ever gets a null set.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext ctx)
        {
            if (this.listItems == null)
            {
                this.ResetListItems();
            }

            if (this.listAuditOperations == null)
            {
                this.ResetListAuditOperations();
            }

            if (this.itemAuditOperations == null)
            {
                this.ResetItemAuditOperations();
            }
        }
        #endregion

        #region Cloning

        public ListAuditItem Clone()
        {
            return new ListAuditItem(this);
        }

        #endregion

    }

}
