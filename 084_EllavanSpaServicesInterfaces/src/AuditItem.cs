/*
 * Base for auditable items that carry a name and a Guid identity. Equality and hashing use only
 * Id, so two items with the same Id are equal whatever their Name or concrete type.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
	[Serializable]
	[DataContract]
	public abstract class AuditItem : IEquatable<AuditItem>
	{
		public abstract void Accept(IAuditItemVisitor visitor);

		[XmlIgnore]
		public abstract bool IsEmpty { get; }

		[XmlAttribute]
		[DataMember]
		public string Name { get; set; }

		[XmlAttribute]
		[DataMember]
		public Guid Id { get; set; }

		protected AuditItem() { }

		/// <summary>
		/// Copies only Name and Id, so the copy compares equal to its source.
		/// </summary>
		protected AuditItem(AuditItem source)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			Name = source.Name;
			Id = source.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as AuditItem);
		}

		public bool Equals(AuditItem other)
		{
			return other != null && Id.Equals(other.Id);
		}

		/// <summary>
		/// XmlSerializer calls ShouldSerializeName to decide whether to write Name; derived types
		/// can override the core method to leave it out.
		/// </summary>
		public bool ShouldSerializeName()
		{
			return ShouldSerializeNameCore();
		}

		protected virtual bool ShouldSerializeNameCore()
		{
			return true;
		}
	}
}
