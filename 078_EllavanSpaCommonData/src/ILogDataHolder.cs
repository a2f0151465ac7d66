/*
 * Looks up, for a given source, a storage item whose records and positions are both long values.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface ILogDataHolder<TKey, in TKey2>
	{
		DataStorageItem<TKey, long, long> GetPositionLog(TKey2 source);
	}
}
