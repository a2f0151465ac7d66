/*
 * Describes one custom audit target: a URL, an object type and an audit type. Equality is by value
 * over those three, with the URL compared ignoring case, and the identity Guid is kept out of
 * equality. Clone goes through the copy constructor, so a clone keeps the Guid and compares equal
 * to its source.
 */
using System;

namespace Ellavan.Spa.Core.Configurations.Interfaces
{
	public class CustomAuditItem : IEquatable<CustomAuditItem>
	{
		private SharePointAuditTypes _type;
		private string _url;
		private SharePointObjectType _objType;

		public CustomAuditItem(string url, SharePointObjectType type, SharePointAuditTypes auditType)
		{
			Url = url;
			ObjectType = type;
			AuditType = auditType;
			// Each new item gets a fresh Guid, so two items with equal values still get different
			// keys.
			Guid = Guid.NewGuid();
		}

		public CustomAuditItem(CustomAuditItem other)
		{
			if (other == null) throw new ArgumentNullException("other");

			Url = other.Url;
			ObjectType = other.ObjectType;
			AuditType = other.AuditType;
			Guid = other.Guid;
		}

		/// <summary>
		/// The item's key in AuditConfiguration.SelectedItems when it is first stored; a new item
		/// gets a new one, a copy keeps it. Not part of equality.
		/// </summary>
		public Guid Guid { get; set; }

		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		public SharePointObjectType ObjectType
		{
			get { return _objType; }
			set { _objType = value; }
		}

		public SharePointAuditTypes AuditType
		{
			get { return _type; }
			set { _type = value; }
		}

		public override bool Equals(object obj)
		{
			var item = obj as CustomAuditItem;
			return item != null && Equals(item);
		}

		public bool Equals(CustomAuditItem other)
		{
			return other != null && (string.Equals(Url, other.Url, StringComparison.OrdinalIgnoreCase) && ObjectType == other.ObjectType && AuditType == other.AuditType);
		}

		public override int GetHashCode()
		{
			int hash = 19;
			if (Url != null)
			{
				// Uppercasing makes URLs that differ only in case hash alike, matching Equals. A
				// null Url is skipped, so the hash starts from 19.
				hash = hash * 31 + Url.ToUpperInvariant().GetHashCode();
			}
			hash = hash * 31 + ObjectType.GetHashCode();
			hash = hash * 31 + AuditType.GetHashCode();
			return hash;
		}

		public CustomAuditItem Clone()
		{
			return new CustomAuditItem(this);
		}
	}
}
