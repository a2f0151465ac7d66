/*
 * Holds the audit settings of one web: its Id, an optional parent web, a nullable AuditView flag,
 * and four sets of list configurations and web, list and item operations. Each set has a get-only
 * property backed by a field that its Reset method replaces with a new empty set. Its
 * ShouldSerialize method reports whether the set holds anything. The default constructor starts
 * everything empty, and the copy constructor builds separate sets from another instance. A
 * deserialization hook puts back any set still null, so callers can read Count without null
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public class WebAuditConfiguration : CustomComparer<WebAuditConfigurationComparerById>
	{
		public WebAuditConfiguration()
		{
			// Guid.Empty for ParentWebId means no parent, so HasParentWeb returns false until one
			// is set.
			this.Id = Guid.Empty;
			this.ParentWebId = Guid.Empty;

			// These Reset calls leave every set non-null and AuditView unset, so IsEmpty is true
			// for a fresh instance.
			this.ResetAuditView();
			this.ResetListConfigurations();
			this.ResetWebOperations();
			this.ResetListOperations();
			this.ResetItemOperations();
		}

		public WebAuditConfiguration(WebAuditConfiguration other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			this.Id = other.Id;
			this.ParentWebId = other.ParentWebId;
			this.AuditView = other.AuditView;
			// Each list configuration is rebuilt with new ListAuditConfiguration(i), so the copy
			// holds its own instances rather than the source's objects.
			this.listConfigurations = Utils.CreateHashSet(other.ListConfigurations.Select(i => new ListAuditConfiguration(i)));
			// The copy constructor reads the source's sets directly, so it needs them non-null, as
			// the constructors and deserialization hook keep them.
			this.webOperations = Utils.CreateHashSet(other.WebOperations);
			this.listOperations = Utils.CreateHashSet(other.ListOperations);
			this.itemOperations = Utils.CreateHashSet(other.ItemOperations);
		}

		[DataMember(IsRequired = true)]
		public Guid Id
		{
			get;
			set;
		}

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public HashSet<ListAuditConfiguration> ListConfigurations
		{
			get { return this.listConfigurations; }
		}

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public HashSet<WebAuditOperation> WebOperations
		{
			get { return this.webOperations; }
		}

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public HashSet<ListAuditOperation> ListOperations
		{
			get { return this.listOperations; }
		}

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public HashSet<ItemAuditOperation> ItemOperations
		{
			get { return this.itemOperations; }
		}

		[DataMember]
		public Guid ParentWebId
		{
			get;
			set;
		}

		[DataMember]
		public bool? AuditView
		{
			get;
			set;
		}

		public bool HasParentWeb()
		{
			return this.ParentWebId != Guid.Empty;
		}

		/// <summary>
		/// Id and ParentWebId play no part. For example, with all four sets empty, AuditView =
		/// false still makes this false, while AuditView = null makes it true.
		/// </summary>
		public bool IsEmpty()
		{
			bool isEmpty = this.ListConfigurations.Count == 0 &&
					this.WebOperations.Count == 0 &&
					this.ListOperations.Count == 0 &&
					this.ItemOperations.Count == 0 &&
					!this.AuditView.HasValue;

			return isEmpty;
		}

		public bool ShouldSerializeListConfigurations()
		{
			return this.ListConfigurations.Count > 0;
		}

		public void ResetListConfigurations()
		{
			this.listConfigurations = new HashSet<ListAuditConfiguration>();
		}

		public bool ShouldSerializeWebOperations()
		{
			return this.WebOperations.Count > 0;
		}

		public void ResetWebOperations()
		{
			this.webOperations = new HashSet<WebAuditOperation>();
		}

		public bool ShouldSerializeListOperations()
		{
			return this.ListOperations.Count > 0;
		}

		public void ResetListOperations()
		{
			this.listOperations = new HashSet<ListAuditOperation>();
		}

		public bool ShouldSerializeItemOperations()
		{
			return this.ItemOperations.Count > 0;
		}

		public void ResetItemOperations()
		{
			this.itemOperations = new HashSet<ItemAuditOperation>();
		}

		public bool ShouldSerializeAuditView()
		{
			return this.AuditView != null;
		}

		public void ResetAuditView()
		{
			this.AuditView = null;
		}

		/// <summary>
		/// DataContractSerializer creates the object without running a constructor, so without this
		/// hook the set fields would stay null whenever the data left them out.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (this.listConfigurations == null)
			{
				this.ResetListConfigurations();
			}

			if (this.webOperations == null)
			{
				this.ResetWebOperations();
			}

			if (this.listOperations == null)
			{
				this.ResetListOperations();
			}

			if (this.itemOperations == null)
			{
				this.ResetItemOperations();
			}
		}

		private HashSet<ListAuditConfiguration> listConfigurations;
		private HashSet<WebAuditOperation> webOperations;
		private HashSet<ListAuditOperation> listOperations;
		private HashSet<ItemAuditOperation> itemOperations;
	}
}
