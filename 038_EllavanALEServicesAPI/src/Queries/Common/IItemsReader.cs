/*
 * Minimal reader contract: GetAllItems yields every item of type TItem as an enumerable.
 */
namespace Ellavan.ALE.Services.API.Queries.Common
{
	using System.Collections.Generic;

	public interface IItemsReader<TItem>
	{
		#region Public Methods and Operators

		IEnumerable<TItem> GetAllItems();

		#endregion
	}
}
