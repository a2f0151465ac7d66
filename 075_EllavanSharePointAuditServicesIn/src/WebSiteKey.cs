/*
 * Pairs a Guid with the SiteKey above it. Copying, equality and hashing all recurse into SiteKey,
 * and ListKey builds on this type the same way.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public class WebSiteKey : IEquatable<WebSiteKey>
	{
		public WebSiteKey()
		{
		}

		public WebSiteKey(Guid id, SiteKey siteKey)
		{
			Id = id;
			SiteKey = siteKey;
		}

		public WebSiteKey(WebSiteKey other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			Id = other.Id;
			SiteKey = new SiteKey(other.SiteKey);
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public SiteKey SiteKey { get; set; }

		public override int GetHashCode()
		{
			return Id.GetHashCode() ^ SiteKey.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (Equals(obj as WebSiteKey));
		}

		public bool Equals(WebSiteKey other)
		{
			// Equals(object) calls this through "as", so any argument that is not a WebSiteKey
			// becomes null and gives false; SiteKey must be set, because it is dereferenced.
			return other != null && Id == other.Id && SiteKey.Equals(other.SiteKey);
		}
	}
}
