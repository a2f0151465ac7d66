/*
 * Holds the audit settings of one site: the last security, view and audit event times, a log
 * trimming retention value, the child web items, and four sets that each pair an operation kind
 * with its site-level filters. The collections are getter-only properties over private fields,
 * which Init or the copy constructor creates and the Reset methods replace. OnDeserializing
 * refills any null collection before member data is read. The ShouldSerialize methods report
 * non-empty sets, and IsEmpty combines them with the base check. Every Accept entry point ends in
 * visitor.Visit(this) through AcceptCore.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    [XmlRoot(ElementName = "SiteAuditItem")]
    public sealed class SiteAuditItem
        : SharePointAuditItem, ICloneable<SiteAuditItem>
    {
        /// <summary>
        /// Child web audit items, replaced only by ResetWebs or by the copy constructor.
        /// </summary>
        private HashSet<WebAuditItem> webs;

        /// <summary>
        /// Each element pairs an operation value with the site-level filter type for that operation
        /// level.
        /// </summary>
        private HashSet<AuditOperationModel<SiteAuditOperation, SiteLevelSiteOperationFilters>> siteAuditOperations;
        private HashSet<AuditOperationModel<WebAuditOperation, SiteLevelWebOperationFilters>> webAuditOperations;
        private HashSet<AuditOperationModel<ListAuditOperation, SiteLevelListOperationFilters>> listAuditOperations;
        private HashSet<AuditOperationModel<ItemAuditOperation, SiteLevelItemOperationFilters>> itemAuditOperations;

        /// <summary>
        /// With no setter, callers change the contents of the returned set in place and cannot swap
        /// the instance.
        /// </summary>
        [DataMember]
        public HashSet<WebAuditItem> Webs
        {
            get
            {
                return this.webs;
            }
        }

        [DataMember]
        [XmlAttribute]
        public DateTime LastSecurityEventTime { get; set; }
        [DataMember]
        [XmlAttribute]
        public DateTime LastViewEventTime { get; set; }
        [DataMember]
        [XmlAttribute]
        public DateTime LastAuditEventTime { get; set; }

        /// <summary>
        /// In XML the set is written under a SiteAuditOperations element, one Item element per
        /// model.
        /// </summary>
        [DataMember]
        [XmlArray("SiteAuditOperations")]
        [XmlArrayItem("Item")]
        public HashSet<AuditOperationModel<SiteAuditOperation, SiteLevelSiteOperationFilters>> SiteAuditOperations
        {
            get { return this.siteAuditOperations; }
        }

        [DataMember]
        [XmlArray("WebAuditOperations")]
        [XmlArrayItem("Item")]
        public HashSet<AuditOperationModel<WebAuditOperation, SiteLevelWebOperationFilters>> WebAuditOperations
        {
            get { return this.webAuditOperations; }
        }

        [DataMember]
        [XmlArray("ListAuditOperations")]
        [XmlArrayItem("Item")]
        public HashSet<AuditOperationModel<ListAuditOperation, SiteLevelListOperationFilters>> ListAuditOperations
        {
            get { return this.listAuditOperations; }
        }

        [DataMember]
        [XmlArray("ItemAuditOperations")]
        [XmlArrayItem("Item")]
        public HashSet<AuditOperationModel<ItemAuditOperation, SiteLevelItemOperationFilters>> ItemAuditOperations
        {
            get { return this.itemAuditOperations; }
        }

        /// <summary>
        /// Not set by Init, so a new item starts at 0; the copy constructor copies it.
        /// </summary>
        [DataMember]
        public int AuditLogTrimmingRetention { get; set; }

        /// <summary>
        /// Starts with default timestamps, an empty web set and fresh operation sets from Init.
        /// </summary>
        public SiteAuditItem()
        {
            this.Init();
        }

        public SiteAuditItem(SiteAuditItem source)
            : base(source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            this.LastSecurityEventTime = source.LastSecurityEventTime;
            this.LastViewEventTime = source.LastViewEventTime;
            this.LastAuditEventTime = source.LastAuditEventTime;

            this.AuditLogTrimmingRetention = source.AuditLogTrimmingRetention;

            // InitOperations must run before the AddRange calls, because the target sets exist
            // only after it; webs is assigned on its own since InitOperations does not touch it.
            this.InitOperations();
            this.webs = source.Webs.CloneWithItems();

            // Elements are added into new sets, so the copy and the source never share a set
            // instance.
            SiteAuditOperations.AddRange(source.SiteAuditOperations);
            WebAuditOperations.AddRange(source.WebAuditOperations);
            ListAuditOperations.AddRange(source.ListAuditOperations);
            ItemAuditOperations.AddRange(source.ItemAuditOperations);
        }

        #region Data related methods

        /// <summary>
        /// Empties the four operation sets in place after the base clears its own; Webs is left as
        /// is.
        /// </summary>
        public override void ClearMonitoredOperations()
        {
            base.ClearMonitoredOperations();
            this.ItemAuditOperations.Clear();
            this.ListAuditOperations.Clear();
            this.WebAuditOperations.Clear();
            this.SiteAuditOperations.Clear();
        }

        #endregion Data related methods

        #region Accept* methods

        /// <summary>
        /// All three overrides pass the visitor to AcceptCore, which compiles only because both
        /// other visitor interfaces convert to ISharePointAuditItemVisitor.
        /// </summary>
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

        private void AcceptCore(ISharePointAuditItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.Visit(this);
        }

        #endregion Accept* methods

        #region Other public methods

        /// <summary>
        /// True only when the base is empty and all five collections are empty; one web child or
        /// one operation model makes it false.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return base.IsEmpty
                    && !this.ShouldSerializeWebs()
                    && !this.ShouldSerializeSiteAuditOperations()
                    && !this.ShouldSerializeWebAuditOperations()
                    && !this.ShouldSerializeListAuditOperations()
                    && !this.ShouldSerializeItemAuditOperations();
            }
        }

        /// <summary>
        /// XmlSerializer checks ShouldSerializeX methods, so an empty Webs set is left out of the
        /// XML.
        /// </summary>
        public bool ShouldSerializeWebs()
        {
            return this.Webs.Count > 0;
        }

        public void ResetWebs()
        {
            this.webs = new HashSet<WebAuditItem>();
        }

        public bool ShouldSerializeSiteAuditOperations()
        {
            return SiteAuditOperations.Count > 0;
        }

        public void ResetSiteAuditOperations()
        {
            // Assigns a new set from the helper rather than clearing the old one, so earlier
            // references to the set keep their contents.
            siteAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<SiteAuditOperation, SiteLevelSiteOperationFilters>();
        }

        public bool ShouldSerializeWebAuditOperations()
        {
            return WebAuditOperations.Count > 0;
        }

        public void ResetWebAuditOperations()
        {
            webAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<WebAuditOperation, SiteLevelWebOperationFilters>();
        }

        public bool ShouldSerializeListAuditOperations()
        {
            return ListAuditOperations.Count > 0;
        }

        public void ResetListAuditOperations()
        {
            listAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ListAuditOperation, SiteLevelListOperationFilters>();
        }

        public bool ShouldSerializeItemAuditOperations()
        {
            return ItemAuditOperations.Count > 0;
        }

        public void ResetItemAuditOperations()
        {
            itemAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ItemAuditOperation, SiteLevelItemOperationFilters>();
        }

        /// <summary>
        /// Data contract deserialization does not run constructors, so the backing fields start
        /// null; this hook gives each a set before the serializer fills members.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            if (Webs == null)
            {
                ResetWebs();
            }
            if (SiteAuditOperations == null)
            {
                ResetSiteAuditOperations();
            }
            if (WebAuditOperations == null)
            {
                ResetWebAuditOperations();
            }
            if (ListAuditOperations == null)
            {
                ResetListAuditOperations();
            }
            if (ItemAuditOperations == null)
            {
                ResetItemAuditOperations();
            }
        }

        public SiteAuditItem Clone()
        {
            return new SiteAuditItem(this);
        }

        #endregion Other public methods

        #region Private methods
        private void Init()
        {
            // default(DateTime) is DateTime.MinValue, which stands for no recorded event yet.
            this.LastSecurityEventTime = default(DateTime);
            this.LastAuditEventTime = default(DateTime);
            this.LastViewEventTime = default(DateTime);

            // Kept apart from InitOperations because the copy constructor fills webs from the
            // source instead.
            this.ResetWebs();
            this.InitOperations();
        }

        private void InitOperations()
        {
            this.ResetSiteAuditOperations();
            this.ResetWebAuditOperations();
            this.ResetListAuditOperations();
            this.ResetItemAuditOperations();
        }

        #endregion Private methods
    }
}
