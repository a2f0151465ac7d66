using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
    /// <summary>
    /// Represents the settings for site notifications.
    /// </summary>
    [Serializable]
    public class SiteNotificationItemSettings : NotificationItemSettings, ICloneable<SiteNotificationItemSettings>
    {
        /// <summary>
        /// Gets the the collection of site-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<SiteAuditOperation> SiteAuditOperations{ get; set; }

        /// <summary>
        /// Gets the the collection of web-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<WebAuditOperation> WebAuditOperations { get; set; }

        /// <summary>
        /// Gets the collection of list-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<ListAuditOperation> ListAuditOperations { get; set; }

        /// <summary>
        /// Gets the collection of item-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<ItemAuditOperation> ItemAuditOperations { get; set; }

        /// <summary>
        /// Initializes a new instance of the SiteNotificationItemSettings class.
        /// </summary>
        public SiteNotificationItemSettings()
        {
            // Every operation set is created here so that a new instance never holds a null
            // collection; Equals, GetHashCode and the ShouldSerialize methods all dereference them
            // without a null check.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the SiteNotificationItemSettings class
        /// based on the copy of specified SiteNotificationItemSettings.
        /// </summary>
        /// <param name="source">An object to be cloned.</param>
        public SiteNotificationItemSettings(SiteNotificationItemSettings source)
            : base(source)
        {
            // The base constructor has already run with source by this point, so this check only
            // guards the copying below and cannot stop the base from seeing a null source.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // The sets are recreated before copying, so the clone gets its own HashSet instances,
            // and adding to or removing from one object's operations never shows up in the other.
            Init();
            SiteAuditOperations.AddRange(source.SiteAuditOperations);
            WebAuditOperations.AddRange(source.WebAuditOperations);
            ListAuditOperations.AddRange(source.ListAuditOperations);
            ItemAuditOperations.AddRange(source.ItemAuditOperations);
        }

        private void Init()
        {
            SiteAuditOperations = new HashSet<SiteAuditOperation>();
            WebAuditOperations = new HashSet<WebAuditOperation>();
            ListAuditOperations = new HashSet<ListAuditOperation>();
            ItemAuditOperations = new HashSet<ItemAuditOperation>();
        }

        /// <summary>
        /// Serves as a hash function for the object.
        /// </summary>
        /// <returns>A hash code that is the XOR of the base hash code and the hash codes of the operation collections.</returns>
        public override int GetHashCode()
        {
            // XOR is order-independent and matches SetEquals, which ignores order, so two equal
            // sets give the same code. Note that equal sub-hashes cancel out, since x ^ x = 0,
            // which only weakens the spread and does not break correctness.
            return base.GetHashCode() ^
                SiteAuditOperations.GetHashCodeForAllElements() ^
                WebAuditOperations.GetHashCodeForAllElements() ^
                ListAuditOperations.GetHashCodeForAllElements() ^
                ItemAuditOperations.GetHashCodeForAllElements();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">An object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // If obj is null or of another type, other is null, so this relies on base.Equals
            // returning false in that case; the && short-circuit is the only thing that keeps
            // other from being dereferenced.
            var other = obj as SiteNotificationItemSettings;
            return
                base.Equals(obj) &&
                SiteAuditOperations.SetEquals(other.SiteAuditOperations) &&
                WebAuditOperations.SetEquals(other.WebAuditOperations) &&
                ListAuditOperations.SetEquals(other.ListAuditOperations) &&
                ItemAuditOperations.SetEquals(other.ItemAuditOperations);
        }

        /// <summary>
        /// Accepts a notification item visitor according to the Visitor design pattern.
        /// </summary>
        /// <param name="visitor">The notification item visitor.</param>
        public override void Accept(INotificationItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            // Passing this with its static type selects the Visit overload for site settings;
            // moving this call into the base class would lose that dispatch.
            visitor.Visit(this);
        }

        /// <summary>
        /// Determines whether the SiteAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeSiteAuditOperations()
        {
            // The XmlSerializer ShouldSerialize convention leaves an empty set out of the output,
            // and the constructor recreates it as empty on read, so empty and omitted round-trip
            // to the same state.
            return SiteAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the SiteAuditOperations property.
        /// </summary>
        public void ResetSiteAuditOperations()
        {
            // Reset assigns a new empty set rather than clearing, so a set obtained earlier by a
            // caller keeps its contents.
            SiteAuditOperations = new HashSet<SiteAuditOperation>();
        }

        /// <summary>
        /// Determines whether the WebAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeWebAuditOperations()
        {
            return WebAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the WebAuditOperations property.
        /// </summary>
        public void ResetWebAuditOperations()
        {
            WebAuditOperations = new HashSet<WebAuditOperation>();
        }

        /// <summary>
        /// Determines whether the ListAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeListAuditOperations()
        {
            return ListAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the ListAuditOperations property.
        /// </summary>
        public void ResetListAuditOperations()
        {
            ListAuditOperations = new HashSet<ListAuditOperation>();
        }


        /// <summary>
        /// Determines whether the ItemAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeItemAuditOperations()
        {
            return ItemAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the ItemAuditOperations property.
        /// </summary>
        public void ResetItemAuditOperations()
        {
            ItemAuditOperations = new HashSet<ItemAuditOperation>();
        }

        /// <summary>
        /// Clones the current object.
        /// </summary>
        /// <returns>Cloned object.</returns>
        public SiteNotificationItemSettings Clone()
        {
            return new SiteNotificationItemSettings(this);
        }
    }

    /// <summary>
    /// Represents the settings for web notifications.
    /// </summary>
    [Serializable]
    public class WebNotificationItemSettings : NotificationItemSettings, ICloneable<WebNotificationItemSettings>
    {
        /// <summary>
        /// Gets the the collection of web-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<WebAuditOperation> WebAuditOperations { get; set; }

        /// <summary>
        /// Gets the collection of list-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<ListAuditOperation> ListAuditOperations { get; set; }

        /// <summary>
        /// Gets the collection of item-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<ItemAuditOperation> ItemAuditOperations { get; set; }

        /// <summary>
        /// Initializes a new instance of the WebNotificationItemSettings class.
        /// </summary>
        public WebNotificationItemSettings()
        {
            // As with the site settings, all three sets are always non-null after construction,
            // because equality, hashing and serialization assume so.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the WebNotificationItemSettings class
        /// based on the copy of specified WebNotificationItemSettings.
        /// </summary>
        /// <param name="source">An object to be cloned.</param>
        public WebNotificationItemSettings(WebNotificationItemSettings source)
            : base(source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // New sets are created before copying so that the copy shares no collection with
            // source.
            Init();
            WebAuditOperations.AddRange(source.WebAuditOperations);
            ListAuditOperations.AddRange(source.ListAuditOperations);
            ItemAuditOperations.AddRange(source.ItemAuditOperations);
        }

        private void Init()
        {
            WebAuditOperations = new HashSet<WebAuditOperation>();
            ListAuditOperations = new HashSet<ListAuditOperation>();
            ItemAuditOperations = new HashSet<ItemAuditOperation>();
        }

        /// <summary>
        /// Serves as a hash function for the object.
        /// </summary>
        /// <returns>
        /// A hash code that is the XOR of the base hash code and the hash codes of the operation collections.
        /// </returns>
        public override int GetHashCode()
        {
            // The XOR of per-set hashes does not depend on element order, which keeps it
            // consistent with SetEquals.
            return base.GetHashCode() ^
                WebAuditOperations.GetHashCodeForAllElements() ^
                ListAuditOperations.GetHashCodeForAllElements() ^
                ItemAuditOperations.GetHashCodeForAllElements();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">An object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null or foreign obj leaves other null; base.Equals must be false then, or
            // SetEquals below would throw.
            var other = obj as WebNotificationItemSettings;

            return
                base.Equals(obj) &&
                WebAuditOperations.SetEquals(other.WebAuditOperations) &&
                ListAuditOperations.SetEquals(other.ListAuditOperations) &&
                ItemAuditOperations.SetEquals(other.ItemAuditOperations);
        }

        /// <summary>
        /// Accepts a notification item visitor according to the Visitor design pattern.
        /// </summary>
        /// <param name="visitor">The notification item visitor.</param>
        public override void Accept(INotificationItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Determines whether the WebAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeWebAuditOperations()
        {
            // An empty set is omitted when serializing and restored as empty by the constructor.
            return WebAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the WebAuditOperations property.
        /// </summary>
        public void ResetWebAuditOperations()
        {
            WebAuditOperations = new HashSet<WebAuditOperation>();
        }

        /// <summary>
        /// Determines whether the ListAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeListAuditOperations()
        {
            return ListAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the ListAuditOperations property.
        /// </summary>
        public void ResetListAuditOperations()
        {
            ListAuditOperations = new HashSet<ListAuditOperation>();
        }


        /// <summary>
        /// Determines whether the ItemAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeItemAuditOperations()
        {
            return ItemAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the ItemAuditOperations property.
        /// </summary>
        public void ResetItemAuditOperations()
        {
            ItemAuditOperations = new HashSet<ItemAuditOperation>();
        }

        /// <summary>
        /// Clones the current object.
        /// </summary>
        /// <returns>Cloned object.</returns>
        public WebNotificationItemSettings Clone()
        {
            return new WebNotificationItemSettings(this);
        }
    }

    /// <summary>
    /// Represents the settings for list notifications.
    /// </summary>
    [Serializable]
    public class ListNotificationItemSettings : NotificationItemSettings, ICloneable<ListNotificationItemSettings>
    {
        /// <summary>
        /// Gets the collection of list-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<ListAuditOperation> ListAuditOperations { get; set; }

        /// <summary>
        /// Gets the collection of item-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<ItemAuditOperation> ItemAuditOperations { get; set; }

        /// <summary>
        /// Initializes a new instance of the ListNotificationItemSettings class.
        /// </summary>
        public ListNotificationItemSettings()
        {
            // Both sets start empty so that later members never meet a null collection.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the ListNotificationItemSettings class
        /// based on the copy of specified ListNotificationItemSettings.
        /// </summary>
        /// <param name="source">An object to be cloned.</param>
        public ListNotificationItemSettings(ListNotificationItemSettings source)
            : base(source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Fresh sets make the clone independent of source.
            Init();
            ListAuditOperations.AddRange(source.ListAuditOperations);
            ItemAuditOperations.AddRange(source.ItemAuditOperations);
        }

        private void Init()
        {
            ListAuditOperations = new HashSet<ListAuditOperation>();
            ItemAuditOperations = new HashSet<ItemAuditOperation>();
        }

        /// <summary>
        /// Serves as a hash function for the object.
        /// </summary>
        /// <returns>
        /// A hash code that is the XOR of the base hash code and the hash codes of the operation collections.
        /// </returns>
        public override int GetHashCode()
        {
            // An order-independent combination that agrees with the set-based Equals.
            return base.GetHashCode() ^
                ListAuditOperations.GetHashCodeForAllElements() ^
                ItemAuditOperations.GetHashCodeForAllElements();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">An object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Here too, a null other is reached only if base.Equals returned true for a
            // non-matching obj.
            var other = obj as ListNotificationItemSettings;

            return
                base.Equals(obj) &&
                ListAuditOperations.SetEquals(other.ListAuditOperations) &&
                ItemAuditOperations.SetEquals(other.ItemAuditOperations);
        }

        /// <summary>
        /// Accepts a notification item visitor according to the Visitor design pattern.
        /// </summary>
        /// <param name="visitor">The notification item visitor.</param>
        public override void Accept(INotificationItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Determines whether the ListAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeListAuditOperations()
        {
            // An empty set is not written out; on reading, the default constructor supplies an
            // empty one.
            return ListAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the ListAuditOperations property.
        /// </summary>
        public void ResetListAuditOperations()
        {
            ListAuditOperations = new HashSet<ListAuditOperation>();
        }


        /// <summary>
        /// Determines whether the ItemAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeItemAuditOperations()
        {
            return ItemAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the ItemAuditOperations property.
        /// </summary>
        public void ResetItemAuditOperations()
        {
            ItemAuditOperations = new HashSet<ItemAuditOperation>();
        }

        /// <summary>
        /// Clones the current object.
        /// </summary>
        /// <returns>Cloned object.</returns>
        public ListNotificationItemSettings Clone()
        {
            return new ListNotificationItemSettings(this);
        }
    }

    /// <summary>
    /// Represents the settings for list item notifications.
    /// </summary>
    [Serializable]
    public class ListItemNotificationItemSettings : NotificationItemSettings, ICloneable<ListItemNotificationItemSettings>
    {
        /// <summary>
        /// Gets the collection of item-level operations map to the specific notification condition.
        /// </summary>
        public HashSet<ItemAuditOperation> ItemAuditOperations { get; set; }

        /// <summary>
        /// Initializes a new instance of the ListItemNotificationItemSettings class.
        /// </summary>
        public ListItemNotificationItemSettings()
        {
            // The single set is never null after construction.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the ListItemNotificationItemSettings class
        /// based on the copy of specified ListItemNotificationItemSettings.
        /// </summary>
        /// <param name="source">An object to be cloned.</param>
        public ListItemNotificationItemSettings(ListItemNotificationItemSettings source)
            : base(source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // A new set is created, so the clone's item operations are separate from those of
            // source.
            Init();
            ItemAuditOperations.AddRange(source.ItemAuditOperations);
        }

        private void Init()
        {
            ItemAuditOperations = new HashSet<ItemAuditOperation>();
        }

        /// <summary>
        /// Serves as a hash function for the object.
        /// </summary>
        /// <returns>
        /// A hash code that is the XOR of the base hash code and the hash code of the operation collection.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal item sets in any order give the same hash, matching SetEquals.
            return base.GetHashCode() ^ ItemAuditOperations.GetHashCodeForAllElements();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">An object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // If the cast fails, safety depends on base.Equals returning false first.
            var other = obj as ListItemNotificationItemSettings;

            return
                base.Equals(obj) &&
                ItemAuditOperations.SetEquals(other.ItemAuditOperations);
        }

        /// <summary>
        /// Accepts a notification item visitor according to the Visitor design pattern.
        /// </summary>
        /// <param name="visitor">The notification item visitor.</param>
        public override void Accept(INotificationItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Determines whether the ItemAuditOperations property should be serialized.
        /// </summary>
        public bool ShouldSerializeItemAuditOperations()
        {
            // An empty set is omitted from XML and comes back empty through the constructor.
            return ItemAuditOperations.Count > 0;
        }

        /// <summary>
        /// Reset the ItemAuditOperations property.
        /// </summary>
        public void ResetItemAuditOperations()
        {
            ItemAuditOperations = new HashSet<ItemAuditOperation>();
        }

        /// <summary>
        /// Clones the current object.
        /// </summary>
        /// <returns>Cloned object.</returns>
        public ListItemNotificationItemSettings Clone()
        {
            return new ListItemNotificationItemSettings(this);
        }
    }
}
