/*
 * The base of the key chain holds just two Guids, Id and WebApplicationId, compared by value, so
 * it has no nested key that could be null.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public class SiteKey : IEquatable<SiteKey>
	{
		public SiteKey()
		{
		}

		public SiteKey(Guid id, Guid webApplicationId)
		{
			Id = id;
			WebApplicationId = webApplicationId;
		}

		public SiteKey(SiteKey other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			Id = other.Id;
			WebApplicationId = other.WebApplicationId;
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public Guid WebApplicationId { get; set; }

		public override int GetHashCode()
		{
			// XOR of the two Guid hashes: swapped Id and WebApplicationId values give the same
			// hash, but Equals still tells them apart by comparing each field in place.
			return Id.GetHashCode() ^ WebApplicationId.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (Equals(obj as SiteKey));
		}

		public bool Equals(SiteKey other)
		{
			return other != null && Id == other.Id && WebApplicationId == other.WebApplicationId;
		}
	}
}
