/*
 * Identifies a custom audit target by URL, object type and audit type, with value equality so
 * items can be kept in hash sets without duplicates. Equals compares the URL ordinally ignoring
 * case and both enum values exactly.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    public class CustomAuditItem : IEquatable<CustomAuditItem>, Common.ICloneable<CustomAuditItem>
    {
        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public SharePointObjectType ObjectType { get; set; }

        [DataMember]
        public SharePointAuditType AuditType { get; set; }

        /// <summary>
        /// Defaults to the WebApplication object type and no audit type; Url stays null.
        /// </summary>
        public CustomAuditItem()
        {
            ObjectType = SharePointObjectType.WebApplication;
            AuditType = SharePointAuditType.None;
        }

        public CustomAuditItem(CustomAuditItem other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            Url = other.Url;
            ObjectType = other.ObjectType;
            AuditType = other.AuditType;
        }

        public CustomAuditItem(string url, SharePointObjectType type, SharePointAuditType auditType)
        {
            Url = url;
            ObjectType = type;
            AuditType = auditType;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a CustomAuditItem, including null, compares unequal.
            CustomAuditItem other = obj as CustomAuditItem;
            return other == null ? false : Equals(other);
        }

        public bool Equals(CustomAuditItem other)
        {
            if (other == null)
            {
                return false;
            }

            // Two null URLs count as equal here, since String.Equals returns true when both
            // arguments are null.
            return String.Equals(Url, other.Url, StringComparison.OrdinalIgnoreCase)
                && (ObjectType == other.ObjectType)
                && (AuditType == other.AuditType)
                ;
        }

        /// <summary>
        /// Mixes the lower-cased URL and ObjectType but not AuditType; items equal under Equals
        /// still hash alike. With a null Url the result is 19 * 31 = 589 plus the ObjectType hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 19;

            if (Url != null)
            {
                hash = (hash * 31) + Url.ToLower(CultureInfo.InvariantCulture).GetHashCode();
            }

            hash = (hash * 31) + ObjectType.GetHashCode();

            return hash;
        }

        public CustomAuditItem Clone()
        {
            return new CustomAuditItem(this);
        }
    }
}
