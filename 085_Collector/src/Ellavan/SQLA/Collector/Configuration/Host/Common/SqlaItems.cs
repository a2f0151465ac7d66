/*
 * Declares IItemLocation, the key-and-path contract ServerItem implements, and SqlaItems, a
 * serializable holder of ServerItem entries.
 */
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Collector.Configuration.Host.Common;

public interface IItemLocation
{
	ItemKey ItemKey { get; }
	string Path { get; }
}

namespace Ellavan.SQLA.Collector.Configuration.Host.Common
{
	[Serializable]
	public class SqlaItems
	{
		#region Fields
		private List<ServerItem> items;
		#endregion
		#region Properties
		public List<ServerItem> Items
		{
			get { return items; }
			set { items = value; }
		}
		#endregion
		#region Constructors
		public SqlaItems()
		{
			// Items starts as an empty list.
			Items = new List<ServerItem>();
		}
		#endregion
	}
}
