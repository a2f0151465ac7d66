/*
 * Identifies a list item by its own Guid plus a ListKey, which chains on to WebSiteKey and
 * SiteKey. Copying, equality and hashing all recurse down that chain, and DataContract
 * serialization carries each level.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public class ListItemKey : IEquatable<ListItemKey>
	{
		public ListItemKey()
		{
		}

		public ListItemKey(Guid id, ListKey listKey)
		{
			Id = id;
			ListKey = listKey;
		}

		public ListItemKey(ListItemKey other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			Id = other.Id;
			// A deep copy, so later edits to either key's ListKey never reach the other; it throws
			// ArgumentNullException when other.ListKey is null.
			ListKey = new ListKey(other.ListKey);
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public ListKey ListKey { get; set; }

		public override int GetHashCode()
		{
			// ListKey must be set before hashing or comparing, since both dereference it.
			return Id.GetHashCode() ^ ListKey.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (Equals(obj as ListItemKey));
		}

		public bool Equals(ListItemKey other)
		{
			return other != null && Id == other.Id && ListKey.Equals(other.ListKey);
		}
	}
}
