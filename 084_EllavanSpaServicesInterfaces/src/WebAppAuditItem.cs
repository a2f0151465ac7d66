/*
 * Audit item for a web application, holding a set of site audit items and a central administration
 * flag. The Sites set has no setter; it is created by the constructor, replaced by ResetSites and
 * restored by OnDeserializing, so it stays non-null. IsEmpty follows ShouldSerializeSites: an item
 * with no sites is empty, and XmlSerializer omits its Sites element. Cloning copies the set
 * through CloneWithItems.
 */
using Ellavan.Spa.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [DataContract]
    [XmlRoot(ElementName = "WebAppAuditItem")]
    [Serializable]
    public sealed class WebAppAuditItem : AuditItem, Ellavan.Spa.Common.ICloneable<WebAppAuditItem>
    {
        /// <summary>
        /// A HashSet, so sites that compare equal under SiteAuditItem's equality are stored once.
        /// </summary>
        private HashSet<SiteAuditItem> sites;

        [DataMember]
        [XmlArray(ElementName="Sites")]
        public HashSet<SiteAuditItem> Sites
        {
            get { return this.sites; }
        }

        [DataMember]
        [XmlAttribute]
        public bool IsCentralAdministration { get; set; }

        public WebAppAuditItem()
        {
            ResetSites();
        }

        public WebAppAuditItem(WebAppAuditItem source)
            : base(source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // Builds a new set, so adding or removing sites on the copy leaves the source
            // untouched.
            this.sites = source.Sites.CloneWithItems();
            this.IsCentralAdministration = source.IsCentralAdministration;
        }

        public override void Accept(IAuditItemVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        public override bool IsEmpty
        {
            get { return !ShouldSerializeSites(); }
        }

        public bool ShouldSerializeSites()
        {
            return this.Sites.Count > 0;
        }

        /// <summary>
        /// Public, so callers can empty an item by discarding every site at once.
        /// </summary>
        public void ResetSites()
        {
            this.sites = new HashSet<SiteAuditItem>();
        }

        #region Serialization

        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            // Data contract deserialization skips the constructor, and Sites has no setter, so the
            // set must exist before items are added to it.
            if (this.sites == null)
            {
                ResetSites();
            }
        }

        #endregion

        #region ICloneable

        public WebAppAuditItem Clone()
        {
            return new WebAppAuditItem(this);
        }

        #endregion
    }
}
