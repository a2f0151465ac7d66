/*
 * Holds the audit settings: a view-audit sub-configuration and a map of selected custom audit
 * items keyed by Guid. Both are created in the constructors and exposed only through getters, so
 * callers change them in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Core.Configurations.Interfaces
{
	public class AuditConfiguration
	{
		private readonly ViewAuditConfiguration viewAuditConfiguration;
		private readonly IDictionary<Guid, CustomAuditItem> selectedItems;

		public AuditConfiguration()
		{
			selectedItems = new Dictionary<Guid, CustomAuditItem>();
			viewAuditConfiguration = new ViewAuditConfiguration();
		}

		public AuditConfiguration(AuditConfiguration other)
		{
			if (other == null) throw new ArgumentNullException("other");

			// The new dictionary lets keys be added or removed without touching the source, but
			// ToDictionary shares the CustomAuditItem objects rather than cloning them.
			selectedItems = other.SelectedItems.ToDictionary(kv => kv.Key, kv => kv.Value);
			viewAuditConfiguration = new ViewAuditConfiguration(other.ViewConfiguration);
		}

		public ViewAuditConfiguration ViewConfiguration
		{
			get { return viewAuditConfiguration; }
		}

		public IDictionary<Guid, CustomAuditItem> SelectedItems
		{
			get { return selectedItems; }
		}
	}
}
