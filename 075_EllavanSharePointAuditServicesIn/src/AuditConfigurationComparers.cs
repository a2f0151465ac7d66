using System;
using System.Collections.Generic;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Two configurations are the same entry when their Ids are equal, whatever they audit.
	/// </summary>
	public class SiteAuditConfigurationComparerById : EqualityComparer<SiteAuditConfiguration>
	{
		public override bool Equals(SiteAuditConfiguration x, SiteAuditConfiguration y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			return x.Id.Equals(y.Id);
		}

		public override int GetHashCode(SiteAuditConfiguration obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return obj.Id.GetHashCode();
		}
	}

	/// <summary>
	/// Two configurations are the same entry when their Ids are equal, whatever they audit.
	/// </summary>
	public class WebAuditConfigurationComparerById : EqualityComparer<WebAuditConfiguration>
	{
		public override bool Equals(WebAuditConfiguration x, WebAuditConfiguration y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			return x.Id.Equals(y.Id);
		}

		public override int GetHashCode(WebAuditConfiguration obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return obj.Id.GetHashCode();
		}
	}

	/// <summary>
	/// Two configurations are the same entry when their Ids are equal, whatever they audit.
	/// </summary>
	public class ListAuditConfigurationComparerById : EqualityComparer<ListAuditConfiguration>
	{
		public override bool Equals(ListAuditConfiguration x, ListAuditConfiguration y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			return x.Id.Equals(y.Id);
		}

		public override int GetHashCode(ListAuditConfiguration obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return obj.Id.GetHashCode();
		}
	}

	/// <summary>
	/// Two configurations are the same entry when their Ids are equal, whatever they audit.
	/// </summary>
	public class ItemAuditConfigurationComparerById : EqualityComparer<ItemAuditConfiguration>
	{
		public override bool Equals(ItemAuditConfiguration x, ItemAuditConfiguration y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			return x.Id.Equals(y.Id);
		}

		public override int GetHashCode(ItemAuditConfiguration obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return obj.Id.GetHashCode();
		}
	}
}
