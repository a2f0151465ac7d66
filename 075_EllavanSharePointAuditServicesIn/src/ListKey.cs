/*
 * Identifies a list by its Guid and its owning WebSiteKey. Copies, equality and hashes hand off to
 * that WebSiteKey, which in turn hands off to SiteKey.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public class ListKey : IEquatable<ListKey>
	{
		public ListKey()
		{
		}

		public ListKey(Guid id, WebSiteKey webSiteKey)
		{
			Id = id;
			WebSiteKey = webSiteKey;
		}

		public ListKey(ListKey other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			Id = other.Id;
			// Cloning the nested key keeps the copy independent of other, so changing either
			// WebSiteKey later does not affect the other key.
			WebSiteKey = new WebSiteKey(other.WebSiteKey);
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public WebSiteKey WebSiteKey { get; set; }

		public override int GetHashCode()
		{
			return Id.GetHashCode() ^ WebSiteKey.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (Equals(obj as ListKey));
		}

		public bool Equals(ListKey other)
		{
			return other != null && Id == other.Id && WebSiteKey.Equals(other.WebSiteKey);
		}
	}
}
