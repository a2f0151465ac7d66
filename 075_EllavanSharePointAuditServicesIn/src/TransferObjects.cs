/*
 * Holds the data contracts that carry audit configuration and its results: configurations for
 * sites, webs, lists and items made of operation sets, and status objects that map each monitored
 * object to per-operation results and error lists. Every collection is created in the constructor
 * and exposed through a get-only property, with a Reset method that replaces it with an empty
 * instance. Paired ShouldSerialize methods report whether a member has entries or is set.
 * OnDeserializing callbacks recreate any collection that is still null, since data contract
 * deserialization does not run constructors. The configuration types also offer copy constructors
 * that rebuild their sets and copy nested configurations one by one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Groups the status of every monitored object by level, from site collection down to list
	/// item; each key maps to a MonitoredItemStatus.
	/// </summary>
	[DataContract]
	public class AuditConfigurationItemsStatus
	{
		private IDictionary<SiteKey, MonitoredItemStatus> siteItems;

		private IDictionary<WebSiteKey, MonitoredItemStatus> webItems;

		private IDictionary<ListKey, MonitoredItemStatus> listItems;

		private IDictionary<ListItemKey, MonitoredItemStatus> listItemItems;

		public AuditConfigurationItemsStatus()
		{
			ResetSiteItems();
			ResetWebItems();
			ResetListItems();
			ResetListItemItems();
		}

		[DataMember]
		public IDictionary<SiteKey, MonitoredItemStatus> SiteItems
		{
			get { return siteItems; }
		}

		[DataMember]
		public IDictionary<WebSiteKey, MonitoredItemStatus> WebItems
		{
			get { return webItems; }
		}

		[DataMember]
		public IDictionary<ListKey, MonitoredItemStatus> ListItems
		{
			get { return listItems; }
		}

		[DataMember]
		public IDictionary<ListItemKey, MonitoredItemStatus> ListItemItems
		{
			get { return listItemItems; }
		}

		/// <summary>
		/// Empties the four dictionaries in place, so references obtained earlier from the
		/// properties stay valid and see the cleared state.
		/// </summary>
		public void Clear()
		{
			SiteItems.Clear();
			WebItems.Clear();
			ListItems.Clear();
			ListItemItems.Clear();
		}

		/// <summary>
		/// True when at least one of the four dictionaries has an entry; an instance with all four
		/// empty reports that there is nothing to write.
		/// </summary>
		public bool ShouldSerialize()
		{
			return ShouldSerializeSiteItems() || ShouldSerializeWebItems() || ShouldSerializeListItems() || ShouldSerializeListItemItems();
		}

		/// <summary>
		/// Follows the ShouldSerialize naming pattern that XmlSerializer looks up for the SiteItems
		/// property; the same holds for the matching methods below.
		/// </summary>
		public bool ShouldSerializeSiteItems()
		{
			return siteItems.Count > 0;
		}

		private void ResetSiteItems()
		{
			siteItems = new Dictionary<SiteKey, MonitoredItemStatus>();
		}

		public bool ShouldSerializeWebItems()
		{
			return webItems.Count > 0;
		}

		private void ResetWebItems()
		{
			webItems = new Dictionary<WebSiteKey, MonitoredItemStatus>();
		}

		public bool ShouldSerializeListItems()
		{
			return listItems.Count > 0;
		}

		private void ResetListItems()
		{
			listItems = new Dictionary<ListKey, MonitoredItemStatus>();
		}

		public bool ShouldSerializeListItemItems()
		{
			return listItemItems.Count > 0;
		}

		private void ResetListItemItems()
		{
			listItemItems = new Dictionary<ListItemKey, MonitoredItemStatus>();
		}

		/// <summary>
		/// Data contract deserialization skips the constructor, so the fields start out null.
		/// Filling them here gives the get-only dictionary properties an instance to receive
		/// incoming entries, and a member missing from the input leaves an empty dictionary instead
		/// of null.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (siteItems == null)
			{
				ResetSiteItems();
			}
			if (webItems == null)
			{
				ResetWebItems();
			}
			if (listItems == null)
			{
				ResetListItems();
			}
			if (listItemItems == null)
			{
				ResetListItemItems();
			}
		}
	}

	/// <summary>
	/// The result of one audit operation, expressed only as a list of error messages; an empty list
	/// means no errors were recorded.
	/// </summary>
	[DataContract]
	public class AuditOperationStatus
	{
		private Collection<string> errors;

		public AuditOperationStatus()
		{
			ResetErrors();
		}

		[DataMember]
		public Collection<string> Errors
		{
			get { return errors; }
		}

		public bool ShouldSerializeErrors()
		{
			return errors.Count > 0;
		}

		private void ResetErrors()
		{
			errors = new Collection<string>();
		}

		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (errors == null)
			{
				ResetErrors();
			}
		}
	}

	/// <summary>
	/// Audit settings for one list item: its identifier and the set of item operations to audit. A
	/// new instance has Guid.Empty as its Id and no operations.
	/// </summary>
	[DataContract]
	public class ItemAuditConfiguration : CustomComparer<ItemAuditConfigurationComparerById>
	{
		private HashSet<ItemAuditOperation> itemOperations;

		public ItemAuditConfiguration()
		{
			Id = Guid.Empty;
			ResetItemOperations();
		}

		/// <summary>
		/// Copies Id and takes the operations through Utils.CreateHashSet instead of assigning the
		/// reference to other's set.
		/// </summary>
		public ItemAuditConfiguration(ItemAuditConfiguration other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			Id = other.Id;
			itemOperations = Utils.CreateHashSet(other.ItemOperations);
		}

		[DataMember(IsRequired = true)]
		public Guid Id { get; set; }

		[DataMember(EmitDefaultValue = true)]
		public HashSet<ItemAuditOperation> ItemOperations
		{
			get
			{
				return itemOperations;
			}
		}

		/// <summary>
		/// Only the operation set counts, so an instance with a real Id but no operations is still
		/// empty.
		/// </summary>
		public bool IsEmpty()
		{
			return ItemOperations.Count == 0;
		}

		public bool ShouldSerializeItemOperations()
		{
			return ItemOperations.Count > 0;
		}

		/// <summary>
		/// This is public, so callers can drop every operation at once. It swaps in a new set, so a
		/// set obtained earlier from ItemOperations keeps its old contents.
		/// </summary>
		public void ResetItemOperations()
		{
			itemOperations = new HashSet<ItemAuditOperation>();
		}

		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (ItemOperations == null)
			{
				ResetItemOperations();
			}
		}
	}

	/// <summary>
	/// Audit settings for one list: operations on the list itself, item operations held at list
	/// level, and separate configurations for individual items.
	/// </summary>
	[DataContract]
	public class ListAuditConfiguration : CustomComparer<ListAuditConfigurationComparerById>
	{
		private HashSet<ItemAuditConfiguration> itemConfigurations;

		private HashSet<ListAuditOperation> listOperations;

		private HashSet<ItemAuditOperation> itemOperations;

		public ListAuditConfiguration()
		{
			Id = Guid.Empty;
			ResetItemConfigurations();
			ResetListOperations();
			ResetItemOperations();
		}

		public ListAuditConfiguration(ListAuditConfiguration other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			Id = other.Id;
			// Each item configuration goes through the ItemAuditConfiguration copy constructor, so
			// the copy holds new item objects instead of the source's.
			itemConfigurations = Utils.CreateHashSet(other.ItemConfigurations.Select(i => new ItemAuditConfiguration(i)));
			listOperations = Utils.CreateHashSet(other.ListOperations);
			itemOperations = Utils.CreateHashSet(other.ItemOperations);
		}

		[DataMember(IsRequired = true)]
		public Guid Id { get; set; }

		/// <summary>
		/// Membership in this set depends on the equality that ItemAuditConfiguration gets from its
		/// CustomComparer base, which decides whether two configurations count as duplicates.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public HashSet<ItemAuditConfiguration> ItemConfigurations
		{
			get
			{
				return itemConfigurations;
			}
		}

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public HashSet<ListAuditOperation> ListOperations
		{
			get
			{
				return listOperations;
			}
		}

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public HashSet<ItemAuditOperation> ItemOperations
		{
			get
			{
				return itemOperations;
			}
		}

		/// <summary>
		/// Empty only when all three sets are empty; for example, a single list operation with no
		/// item settings makes it non-empty.
		/// </summary>
		public bool IsEmpty()
		{
			return ItemConfigurations.Count == 0 &&
				   ListOperations.Count == 0 &&
				   ItemOperations.Count == 0;
		}

		public bool ShouldSerializeItemConfigurations()
		{
			return ItemConfigurations.Count > 0;
		}

		public void ResetItemConfigurations()
		{
			itemConfigurations = new HashSet<ItemAuditConfiguration>();
		}

		public bool ShouldSerializeListOperations()
		{
			return ListOperations.Count > 0;
		}

		public void ResetListOperations()
		{
			listOperations = new HashSet<ListAuditOperation>();
		}

		public bool ShouldSerializeItemOperations()
		{
			return ItemOperations.Count > 0;
		}

		public void ResetItemOperations()
		{
			itemOperations = new HashSet<ItemAuditOperation>();
		}

		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (itemConfigurations == null)
			{
				ResetItemConfigurations();
			}
			if (listOperations == null)
			{
				ResetListOperations();
			}
			if (itemOperations == null)
			{
				ResetItemOperations();
			}
		}
	}

	/// <summary>
	/// Pairs one value of type T with an AuditOperationStatus holding its errors;
	/// MonitoredItemStatus uses it with bool and with int.
	/// </summary>
	[DataContract]
	public class SingleOperationStatus<T>
	{
		public SingleOperationStatus()
		{
			Value = default(T);
			ResetStatus();
		}

		[DataMember]
		public T Value { get; set; }

		[DataMember]
		public AuditOperationStatus Status { get; set; }

		/// <summary>
		/// Status has a setter, but this still makes sure an instance exists when the input omits
		/// it, since the constructor does not run during deserialization.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (Status == null)
			{
				ResetStatus();
			}
		}

		private void ResetStatus()
		{
			Status = new AuditOperationStatus();
		}
	}

	/// <summary>
	/// The status of one monitored object: an object-level error, results for each operation and
	/// each security operation, and two optional single-value results.
	/// </summary>
	[DataContract]
	public class MonitoredItemStatus
	{
		private IDictionary<AuditOperation, AuditOperationStatus> operations;

		private IDictionary<SecurityOperations, AuditOperationStatus> securityOperations;

		public MonitoredItemStatus()
		{
			ResetOperations();
			ResetSecurityOperations();
			ResetViewOperation();
			ResetAuditLogRetention();
		}

		[DataMember]
		public string ObjectError { get; set; }

		/// <summary>
		/// Both null and an empty string count as no error.
		/// </summary>
		public bool IsObjectError()
		{
			return !string.IsNullOrEmpty(ObjectError);
		}

		[DataMember]
		public IDictionary<AuditOperation, AuditOperationStatus> Operations
		{
			get { return operations; }
		}

		[DataMember]
		public IDictionary<SecurityOperations, AuditOperationStatus> SecurityOperations
		{
			get { return securityOperations; }
		}

		[DataMember]
		public SingleOperationStatus<bool> ViewOperation { get; set; }

		[DataMember]
		public SingleOperationStatus<int> AuditLogRetention { get; set; }

		public bool ShouldSerializeOperations()
		{
			return operations.Count > 0;
		}

		private void ResetOperations()
		{
			operations = new Dictionary<AuditOperation, AuditOperationStatus>();
		}

		public bool ShouldSerializeSecurityOperations()
		{
			return securityOperations.Count > 0;
		}

		private void ResetSecurityOperations()
		{
			securityOperations = new Dictionary<SecurityOperations, AuditOperationStatus>();
		}

		public bool ShouldSerializeViewOperation()
		{
			return ViewOperation != null;
		}

		/// <summary>
		/// Unlike the collection resets, these set the member to null, and
		/// ShouldSerializeViewOperation then reports it as absent.
		/// </summary>
		private void ResetViewOperation()
		{
			ViewOperation = null;
		}

		public bool ShouldSerializeAuditLogRetention()
		{
			return AuditLogRetention != null;
		}

		private void ResetAuditLogRetention()
		{
			AuditLogRetention = null;
		}

		/// <summary>
		/// Only the two dictionaries are recreated; ViewOperation and AuditLogRetention may stay
		/// null, because null means they are absent.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (operations == null)
			{
				ResetOperations();
			}
			if (securityOperations == null)
			{
				ResetSecurityOperations();
			}
		}
	}

	/// <summary>
	/// Audit settings for a site collection: operation sets for the site, web, list and item
	/// levels, nested web configurations, and two optional values, a security operations setting
	/// and an audit log trimming retention, both null when unset.
	/// </summary>
	[DataContract]
	public class SiteAuditConfiguration : CustomComparer<SiteAuditConfigurationComparerById>
	{
		private HashSet<WebAuditConfiguration> webConfigurations;
		private HashSet<SiteAuditOperation> siteOperations;
		private HashSet<WebAuditOperation> webOperations;
		private HashSet<ListAuditOperation> listOperations;
		private HashSet<ItemAuditOperation> itemOperations;

		public SiteAuditConfiguration()
		{
			// Id starts as a default SiteKey, not null.
			Id = new SiteKey();
			ResetSecurityOperations();
			ResetAuditLogTrimmingRetention();
			ResetWebConfigurations();
			ResetSiteOperations();
			ResetWebOperations();
			ResetListOperations();
			ResetItemOperations();
		}

		public SiteAuditConfiguration(SiteAuditConfiguration other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			// The key is copied through the SiteKey copy constructor and each web configuration
			// through WebAuditConfiguration's copy constructor, so new objects are built instead
			// of sharing other's; the nullable values are copied as values.
			Id = new SiteKey(other.Id);
			SecurityOperations = other.SecurityOperations;
			AuditLogTrimmingRetention = other.AuditLogTrimmingRetention;
			webConfigurations = Utils.CreateHashSet(other.WebConfigurations.Select(i => new WebAuditConfiguration(i)));
			siteOperations = Utils.CreateHashSet(other.siteOperations);
			webOperations = Utils.CreateHashSet(other.webOperations);
			listOperations = Utils.CreateHashSet(other.listOperations);
			itemOperations = Utils.CreateHashSet(other.itemOperations);
		}

        [DataMember(IsRequired = true)]
        public SiteKey Id { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public HashSet<WebAuditConfiguration> WebConfigurations
		{
			get
			{
				return webConfigurations;
			}
		}

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public HashSet<SiteAuditOperation> SiteOperations
		{
			get
			{
				return siteOperations;
			}
		}

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public HashSet<WebAuditOperation> WebOperations
		{
			get
			{
				return webOperations;
			}
		}

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public HashSet<ListAuditOperation> ListOperations
		{
			get
			{
				return listOperations;
			}
		}

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public HashSet<ItemAuditOperation> ItemOperations
		{
			get
			{
				return itemOperations;
			}
		}

		/// <summary>
		/// EmitDefaultValue is true, so a null value is still written to data contract output,
		/// while ShouldSerializeSecurityOperations reports it as absent.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public SecurityOperations? SecurityOperations { get; set; }

		[DataMember]
		public int? AuditLogTrimmingRetention { get; set; }

		/// <summary>
		/// Needs every set empty and both nullable members null; for example,
		/// AuditLogTrimmingRetention set to 30 with nothing else makes the configuration non-empty.
		/// </summary>
		public bool IsEmpty()
		{
			return WebConfigurations.Count == 0 &&
				   SiteOperations.Count == 0 &&
				   WebOperations.Count == 0 &&
				   ListOperations.Count == 0 &&
				   ItemOperations.Count == 0 &&
				   SecurityOperations == null &&
				   AuditLogTrimmingRetention == null;
		}

		public bool ShouldSerializeWebConfigurations()
		{
			return WebConfigurations.Count > 0;
		}

		public void ResetWebConfigurations()
		{
			webConfigurations = new HashSet<WebAuditConfiguration>();
		}

		public bool ShouldSerializeSiteOperations()
		{
			return SiteOperations.Count > 0;
		}

		public void ResetSiteOperations()
		{
			siteOperations = new HashSet<SiteAuditOperation>();
		}

		public bool ShouldSerializeWebOperations()
		{
			return WebOperations.Count > 0;
		}

		public void ResetWebOperations()
		{
			webOperations = new HashSet<WebAuditOperation>();
		}

		public bool ShouldSerializeListOperations()
		{
			return ListOperations.Count > 0;
		}

		public void ResetListOperations()
		{
			listOperations = new HashSet<ListAuditOperation>();
		}

		public bool ShouldSerializeItemOperations()
		{
			return ItemOperations.Count > 0;
		}

		public void ResetItemOperations()
		{
			itemOperations = new HashSet<ItemAuditOperation>();
		}

		public bool ShouldSerializeSecurityOperations()
		{
            return SecurityOperations != null;
		}

		public void ResetSecurityOperations()
		{
			SecurityOperations = null;
		}

		public bool ShouldSerializeAuditLogTrimmingRetention()
		{
			return AuditLogTrimmingRetention != null;
		}

		public void ResetAuditLogTrimmingRetention()
		{
			AuditLogTrimmingRetention = null;
		}

		/// <summary>
		/// Only the five sets are recreated, because the two nullable members already default to
		/// null.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (WebConfigurations == null)
			{
				ResetWebConfigurations();
			}
			if (SiteOperations == null)
			{
				ResetSiteOperations();
			}
			if (WebOperations == null)
			{
				ResetWebOperations();
			}
			if (ListOperations == null)
			{
				ResetListOperations();
			}
			if (ItemOperations == null)
			{
				ResetItemOperations();
			}
		}
	}
}
