/*
 * Attribute that marks fields and properties for tree translation. It carries the stored name,
 * read-only flag, collection storage mode, missing-read behaviour and item id field. Each
 * constructor sets a subset and chains to a smaller one, and unset options keep the field defaults
 * below.
 */
using System;

namespace SCMLib.ConfServer.TreeTranslator
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	class TranslateMember : Attribute
	{
		internal enum CollectionsStoreMode
		{
			IntegerId = 0,
			GuidId = 1,
			Multivalue = 2,
			ItemFileld = 3,
		}

		internal enum OnMissingRead
		{
			TypeDefault = 0,
			Preserve = 1
		}

		#region Constructors
		/// <summary>
		/// The member keeps its own name in the tree unless TranslateName says otherwise.
		/// </summary>
		internal TranslateMember()
		{
		}

		/// <summary>
		/// A null translateName leaves the member's own name in use, just as the parameterless
		/// constructor does.
		/// </summary>
		internal TranslateMember(string translateName)
		{
			TranslateName = translateName;
		}

		internal TranslateMember(string translateName, bool readOnly)
			: this(translateName)
		{
			ReadOnly = readOnly;
		}

		internal TranslateMember(string translateName, bool readOnly, CollectionsStoreMode csm)
			: this(translateName, readOnly)
		{
			CollectionsStMode = csm;
		}

		internal TranslateMember(CollectionsStoreMode csm)
		{
			CollectionsStMode = csm;
		}

		/// <summary>
		/// The item id field is set together with a store mode, the only way a constructor sets it;
		/// the ItemIdField setter can also set it.
		/// </summary>
		internal TranslateMember(CollectionsStoreMode csm, string itemIdField)
			: this(csm)
		{
			ItemIdField = itemIdField;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Name of field or property to store in RepositoryLib.
		/// </summary>
		public string TranslateName
		{
			get { return m_translateName; }
			set { this.m_translateName = value; }
		}


		public CollectionsStoreMode CollectionsStMode
		{
			get { return m_csm; }
			set { this.m_csm = value; }
		}

		public bool ReadOnly
		{
			get { return m_bReadOnly; }
			set { this.m_bReadOnly = value; }
		}

		/// <summary>
		/// No constructor takes this, so it can only be set as a named property on the attribute.
		/// </summary>
		public OnMissingRead MissingRead
		{
			get { return m_omr; }
			set { m_omr = value; }
		}

		public string ItemIdField
		{
			get { return m_itemIdField; }
			set { this.m_itemIdField = value; }
		}
		#endregion

		/// <summary>
		/// Any two TranslateMember instances match, whatever their settings.
		/// </summary>
		public override bool Match(object obj)
		{
			return (obj is TranslateMember);
		}

		private string m_translateName = null;
		/// <summary>
		/// IntegerId, not read-only and TypeDefault are the values in effect when no constructor or
		/// property changes them.
		/// </summary>
		private CollectionsStoreMode m_csm = CollectionsStoreMode.IntegerId;
		private bool m_bReadOnly = false;
		private OnMissingRead m_omr = OnMissingRead.TypeDefault;
		private string m_itemIdField;
	}
}
