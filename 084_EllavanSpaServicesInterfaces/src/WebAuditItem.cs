/*
 * Describes the auditing settings for one SharePoint web: its child list settings, three sets of
 * monitored operations for web, list and item operations (each paired with a filter), a single
 * view-audit switch, and the ID of the parent web. Construction and the deserialization hook make
 * sure every set and the view setting exist, so callers can fill the sets in place through
 * read-only getters. The ShouldSerialize methods let serializers omit empty sets, an off view
 * switch and an empty parent ID, and the same tests decide IsEmpty. Copying and visitor dispatch
 * work as they do for list items.
 */
namespace Ellavan.Spa.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using Ellavan.Spa.Common;
    using Ellavan.SharePoint.Audit.Services.Interfaces;

    [Serializable]
    [DataContract]
    public sealed class WebAuditItem : SharePointAuditItem, ICloneable<WebAuditItem>
    {
        #region Fields

        private HashSet<ListAuditItem> lists;
        private HashSet<AuditOperationModel<WebAuditOperation, WebLevelWebOperationFilters>> webAuditOperations;
        private HashSet<AuditOperationModel<ListAuditOperation, WebLevelListOperationFilters>> listAuditOperations;
        private HashSet<AuditOperationModel<ItemAuditOperation, WebLevelItemOperationFilters>> itemAuditOperations;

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
        [XmlAttribute]
        public Guid ParentWebId
        {
            get;
            set;
        }

        /// <summary>
        /// Has no DataMember, so data contract serialization skips it; XML serialization writes it
        /// only while its Operation flag is on.
        /// </summary>
        public AuditOperationModel<bool, WebLevelViewWebOperationFilters> AuditView { get; set; }

        [DataMember]
        public HashSet<ListAuditItem> Lists
        {
            get
            {
                return this.lists;
            }
        }

        [DataMember]
        [XmlArrayItem(ElementName = "Item")]
        public HashSet<AuditOperationModel<WebAuditOperation, WebLevelWebOperationFilters>> WebAuditOperations
        {
            get
            {
                return this.webAuditOperations;
            }
        }

        [DataMember]
        [XmlArrayItem(ElementName = "Item")]
        public HashSet<AuditOperationModel<ListAuditOperation, WebLevelListOperationFilters>> ListAuditOperations
        {
            get
            {
                return this.listAuditOperations;
            }
        }

        [DataMember]
        [XmlArrayItem(ElementName = "Item")]
        public HashSet<AuditOperationModel<ItemAuditOperation, WebLevelItemOperationFilters>> ItemAuditOperations
        {
            get
            {
                return this.itemAuditOperations;
            }
        }
        
        #endregion

        #region Constructors and Destructor

        public WebAuditItem()
        {
            this.Init();
        }

        public WebAuditItem(WebAuditItem source)
            : base(source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Creates fresh operation sets and defaults before the source's values overwrite them;
            // lists is taken from the clone of the source's lists instead of being reset.
            this.InitOperations();
            this.ResetParentWebId();

            this.ImageUrl = source.ImageUrl;
            this.ParentWebId = source.ParentWebId;
            this.AuditView = source.AuditView;

            this.lists = source.Lists.CloneWithItems();
            // The copy gets its own operation sets, so later changes to them leave the source's
            // sets unchanged.
            this.WebAuditOperations.AddRange(source.WebAuditOperations);
            this.ListAuditOperations.AddRange(source.ListAuditOperations);
            this.ItemAuditOperations.AddRange(source.ItemAuditOperations);
        }

        #endregion
        
        #region Methods
        /// <summary>
        /// Turns every kind of monitored operation off, including view auditing, which goes back to
        /// Operation false with the ThisObject filter; the child lists are kept.
        /// </summary>
        public override void ClearMonitoredOperations()
        {
            base.ClearMonitoredOperations();

            this.ItemAuditOperations.Clear();
            this.ListAuditOperations.Clear();
            this.WebAuditOperations.Clear();
            this.ResetAuditViewOperations();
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
        /// An empty GUID means no parent web is set.
        /// </summary>
        public bool HasParentWeb()
        {
            return this.ParentWebId != Guid.Empty;
        }

        #endregion

        /// <summary>
        /// Target of all three Accept overloads; each visitor interface converts to
        /// ISharePointAuditItemVisitor, and a null visitor throws before any visit.
        /// </summary>
        private void AcceptCore(ISharePointAuditItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// True only when the base is empty, there are no child lists or operations, and view
        /// auditing is off; for example, a web with no lists and no operations but with
        /// AuditView.Operation true is not empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return base.IsEmpty &&
                       !this.ShouldSerializeLists() &&
                       !this.ShouldSerializeWebAuditOperations() &&
                       !this.ShouldSerializeListAuditOperations() &&
                       !this.ShouldSerializeItemAuditOperations() &&
                       !this.ShouldSerializeAuditView();
            }
        }

        /// <summary>
        /// Gives every member a defined starting value: empty sets, no parent web, and view
        /// auditing off.
        /// </summary>
        private void Init()
        {
            this.ResetLists();
            this.InitOperations();
            this.ResetParentWebId();
            this.ResetAuditViewOperations();
        }

        private void InitOperations()
        {
            this.ResetWebAuditOperations();
            this.ResetListAuditOperations();
            this.ResetItemAuditOperations();
        }

        #region Conditional serialization

        public bool ShouldSerializeLists()
        {
            return this.Lists.Count > 0;
        }

        public void ResetLists()
        {
            this.lists = new HashSet<ListAuditItem>();
        }

        public bool ShouldSerializeWebAuditOperations()
        {
            return this.WebAuditOperations.Count > 0;
        }

        public void ResetWebAuditOperations()
        {
            this.webAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<WebAuditOperation, WebLevelWebOperationFilters>();
        }

        public bool ShouldSerializeListAuditOperations()
        {
            return this.ListAuditOperations.Count > 0;
        }

        public void ResetListAuditOperations()
        {
            this.listAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ListAuditOperation, WebLevelListOperationFilters>();
        }

        public bool ShouldSerializeItemAuditOperations()
        {
            return this.ItemAuditOperations.Count > 0;
        }

        public void ResetItemAuditOperations()
        {
            this.itemAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ItemAuditOperation, WebLevelItemOperationFilters>();
        }

        /// <summary>
        /// Writes AuditView only when view auditing is on, since the off state matches the value
        /// the constructor sets.
        /// </summary>
        public bool ShouldSerializeAuditView()
        {
            return this.AuditView.Operation;
        }

        public void ResetAuditViewOperations()
        {
            this.AuditView = new AuditOperationModel<bool, WebLevelViewWebOperationFilters>() { Operation = false, OperationFilter = WebLevelViewWebOperationFilters.ThisObject };
        }

        /// <summary>
        /// Omits ParentWebId when it is Guid.Empty, the same value ResetParentWebId restores.
        /// </summary>
        public bool ShouldSerializeParentWebId()
        {
            return this.HasParentWeb();
        }

        public void ResetParentWebId()
        {
            this.ParentWebId = Guid.Empty;
        }
        #endregion

        #region Deserialization
        /// <summary>
        /// Data contract and binary deserialization build this object without running the
        /// constructor, so the fields start null; this fills in defaults before members are read.
        /// AuditView needs this too because, lacking a DataMember, data contract deserialization
        /// never sets it.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext ctx)
        {
            if (this.Lists == null)
            {
                this.ResetLists();
            }

            if (this.WebAuditOperations == null)
            {
                this.ResetWebAuditOperations();
            }

            if (this.ListAuditOperations == null)
            {
                this.ResetListAuditOperations();
            }
            
            if (this.ItemAuditOperations == null)
            {
                this.ResetItemAuditOperations();
            }

            if (this.AuditView == null)
            {
                this.ResetAuditViewOperations();
            }
        }
        #endregion

        #region Cloning

        public WebAuditItem Clone()
        {
            return new WebAuditItem(this);
        }

        #endregion

    }


}
