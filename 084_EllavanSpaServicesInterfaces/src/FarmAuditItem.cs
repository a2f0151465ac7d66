/*
 * Represents the farm-level audit item: an optional snapshot setting, a set of web application
 * items and an error text from the last update. It joins the visitor pattern through Accept,
 * counts as empty when it has no web applications, and returns false from ShouldSerializeNameCore.
 * Copies build a new snapshot and take the web application set through CloneWithItems, while the
 * immutable error string is shared.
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
    public sealed class FarmAuditItem : AuditItem, Common.ICloneable<FarmAuditItem>
    {
        private HashSet<WebAppAuditItem> webApps;

        [DataMember]
        public SnapshotAuditItem Snapshot { get; set; }

        [DataMember(Name = "WebApps")]
        [XmlArray(ElementName = "WebApps")]
        public HashSet<WebAppAuditItem> WebApps
        {
            get
            {
                return this.webApps;
            }
        }

        [DataMember]
        public string LastUpdateResult { get; set; }

        public FarmAuditItem()
        {
            ResetSnapshot();
            ResetWebApps();
            ResetLastUpdateResult();
        }

        public FarmAuditItem(FarmAuditItem source)
            : base(source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // A null snapshot stays null; otherwise a new SnapshotAuditItem is built from it so
            // the two farm items do not share one.
            this.Snapshot = source.Snapshot != null ? new SnapshotAuditItem(source.Snapshot) : null;
            this.webApps = source.WebApps.CloneWithItems<WebAppAuditItem>();
            this.LastUpdateResult = source.LastUpdateResult;
        }

        public override void Accept(IAuditItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Only web applications count; an item with a snapshot or an error text but no web apps is
        /// still empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return !ShouldSerializeWebApps();
            }
        }

        /// <summary>
        /// Tests only for null, while ShouldSerializeLastUpdateResult also skips an empty string,
        /// so an empty string counts as an error here yet is not written.
        /// </summary>
        public bool IsContainsError()
        {
            return LastUpdateResult != null;
        }

        public bool ShouldSerializeWebApps()
        {
            return WebApps.Count > 0;
        }

        public void ResetWebApps()
        {
            this.webApps = new HashSet<WebAppAuditItem>();
        }

        /// <summary>
        /// A snapshot that is present but disabled is left out of the output.
        /// </summary>
        public bool ShouldSerializeSnapshot()
        {
            return Snapshot != null && Snapshot.Enabled;
        }

        public void ResetSnapshot()
        {
            Snapshot = null;
        }

        public bool ShouldSerializeLastUpdateResult()
        {
            return !String.IsNullOrEmpty(LastUpdateResult);
        }

        public void ResetLastUpdateResult()
        {
            LastUpdateResult = null;
        }

        /// <summary>
        /// Only the web app set is restored here; Snapshot and LastUpdateResult may stay null,
        /// which their ShouldSerialize checks already handle.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            if (webApps == null)
            {
                ResetWebApps();
            }
        }

        public new FarmAuditItem Clone()
        {
            return new FarmAuditItem(this);
        }

        protected override bool ShouldSerializeNameCore()
        {
            return false;
        }
    }
}
