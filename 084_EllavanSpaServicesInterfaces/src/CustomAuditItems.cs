/*
 * Holds a set of CustomAuditItem entries together with a version string kept in a VersionHolder.
 * The set uses CustomAuditItem's value equality, so adding an item equal to one already present
 * leaves the set unchanged. GetCurrentVersion reports the fixed 2.0 version, while
 * GetVersionNumber returns whatever the holder reports for the stored text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
    public class CustomAuditItems : ICloneable<CustomAuditItems>
    {
        private static readonly Version currentVersion = new Version(2, 0);

        /// <summary>
        /// The version travels in the data through the Version property, not through this field.
        /// </summary>
        [NonSerialized]
        private VersionHolder version;

        private HashSet<CustomAuditItem> items;

        public CustomAuditItems()
            : this((Version)null)
        {
            ResetItems();
        }

        public CustomAuditItems(Version version)
        {
            this.version = new VersionHolder(version);
            ResetItems();
        }

        public CustomAuditItems(CustomAuditItems other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            this.version = new VersionHolder(other.version);
            // Takes the set from other.Items through CloneWithItems instead of assigning the same
            // reference.
            this.items = other.Items.CloneWithItems();
        }

        [DataMember]
        public HashSet<CustomAuditItem> Items
        {
            get
            {
                return this.items;
            }
        }

        public bool ShouldSerializeItems()
        {
            return Items.Count > 0;
        }

        private void ResetItems()
        {
            this.items = new HashSet<CustomAuditItem>();
        }

        /// <summary>
        /// Reads and writes the holder's Text, so the holder must exist before a serializer sets
        /// this value; OnDeserializing ensures that.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string Version
        {
            get
            {
                return this.version.Text;
            }
            set
            {
                this.version.Text = value;
            }
        }

        public CustomAuditItems Clone()
        {
            return new CustomAuditItems(this);
        }

        public Version GetVersionNumber()
        {
            return this.version.GetVersionNumber();
        }

        public static Version GetCurrentVersion()
        {
            return currentVersion;
        }

        /// <summary>
        /// Runs before member values are read, because the Version setter dereferences the holder.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            this.version = this.version ?? new VersionHolder();
        }

        /// <summary>
        /// Leaves an empty set when the data holds no items.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (items == null)
            {
                ResetItems();
            }
        }
    }
}
