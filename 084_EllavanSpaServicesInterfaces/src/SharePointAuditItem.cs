/*
 * Abstract base for audit items identified by a URL that track which security operations are
 * monitored. An item counts as empty when Security is None, and ClearMonitoredOperations puts it
 * back to None. Subclasses implement AcceptSharePointItemVisitor to dispatch to a
 * SharePoint-specific visitor.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [DataContract]
    [Serializable]
    public abstract class SharePointAuditItem : MonitoredAuditItem
    {
        protected SharePointAuditItem()
        {
            this.Security = SecurityOperations.None;
        }

        protected SharePointAuditItem(SharePointAuditItem source)
            : base(source)
        {
            if (source == null) 
                throw new ArgumentNullException("source");

            this.Url = source.Url;
            this.Security = source.Security;
        }

        [XmlAttribute]
        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public SecurityOperations Security { get; set; }

        /// <summary>
        /// Only Security is reset; Url keeps its value.
        /// </summary>
        public override void ClearMonitoredOperations()
        {
            this.Security = SecurityOperations.None;    
        }

        public override bool IsEmpty
        {
            get
            {
                return this.Security == SecurityOperations.None;
            }
        }

        public abstract void AcceptSharePointItemVisitor(ISharePointAuditItemVisitor visitor);
    }
}
