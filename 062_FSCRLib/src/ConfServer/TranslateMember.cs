/*
 * Attribute that tags a field or property with mapping options: an external name, a read-only
 * flag, a collection store mode, a missing-value behaviour and an item id field. The constructors
 * set only subsets of these and chain to one another. The other options can be set as named
 * properties, as the other types do with ReadOnly and MissingRead.
 */
using System;

namespace FSCRLib.ConfServer
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	internal class TranslateMember : Attribute
	{
		/// <summary>
		/// Options not passed keep their defaults: IntegerId, TypeDefault, not read-only, and a
		/// null item id field.
		/// </summary>
		internal TranslateMember(string translateName)
		{
			this.name = translateName;
		}

		internal TranslateMember(string translateName, bool readOnly) : this(translateName)
		{
			this.readOnly = readOnly;
		}

		internal TranslateMember(string translateName, bool readOnly, TranslateMember.CollectionsStoreMode csm) : this(translateName, readOnly)
		{
			this.csm = csm;
		}

		internal TranslateMember(TranslateMember.CollectionsStoreMode csm)
		{
			this.csm = csm;
		}

		internal TranslateMember(TranslateMember.CollectionsStoreMode csm, string itemIdField) : this(csm)
		{
			this.itemIdField = itemIdField;
		}

		public string TranslateName
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public TranslateMember.CollectionsStoreMode CollectionsStMode
		{
			get
			{
				return this.csm;
			}
			set
			{
				this.csm = value;
			}
		}

		public bool ReadOnly
		{
			get
			{
				return this.readOnly;
			}
			set
			{
				this.readOnly = value;
			}
		}

		public TranslateMember.OnMissingRead MissingRead
		{
			get
			{
				return this.missingRead;
			}
			set
			{
				this.missingRead = value;
			}
		}

		public string ItemIdField
		{
			get
			{
				return this.itemIdField;
			}
			set
			{
				this.itemIdField = value;
			}
		}

		/// <summary>
		/// Any two TranslateMember instances match, whatever their settings.
		/// </summary>
		public override bool Match(object obj)
		{
			return obj is TranslateMember;
		}

		internal enum OnMissingRead
		{
			TypeDefault,
			Preserve
		}

		internal enum CollectionsStoreMode
		{
			IntegerId,
			GuidId,
			Multivalue
		}

		private string name;

		private TranslateMember.CollectionsStoreMode csm;

		private bool readOnly;

		private TranslateMember.OnMissingRead missingRead;

		private string itemIdField;
	}
}
