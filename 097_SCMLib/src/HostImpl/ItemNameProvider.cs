/*
 * Resolves an item ID to its display name through the plan given to the constructor; without a
 * plan, every lookup fails.
 */
using SCMLib.LogManagement;
using SCMLib.ServerSessions;
using Ellavan.WSA.Common;

namespace SCMLib.HostImpl
{
	/// <summary>
	/// Provides logged item display name based on item ID
	/// </summary>
	class ItemNameProvider : IItemNameProvider
	{
		private readonly IPlanInfo planInfo;

		public ItemNameProvider(IPlanInfo planInfo)
		{
			this.planInfo = planInfo;
		}

		#region IItemNameProvider Members

		public bool TryGetItemName(string itemID, out string itemName)
		{
			itemName = null;
			// A missing plan and a null ID both give false, with itemName left null.
			if (this.planInfo == null || itemID == null)
				return false;

			ItemDisplayInfo displayInfo;
			if (this.planInfo.TryFindItemDisplayInfoByServer(itemID, out displayInfo))
			{
				itemName = displayInfo.DisplayName;
                return true;
			}
		    return false;
		}

		#endregion
	}
}
