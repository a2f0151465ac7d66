/*
 * Record writer that can be positioned and carries a settable AutoFlush switch.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface INavigableDataSetWriter<in T, TPosition>:IDataSetWriter<T>, INavigable<TPosition>
	{
		bool AutoFlush
		{
			get;
			set;
		}
	}
}
