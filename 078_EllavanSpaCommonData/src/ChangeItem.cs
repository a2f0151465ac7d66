/*
 * Generic holder for the old and new value of one item.
 */
namespace Ellavan.Spa.Common.Data
{
	public class ChangeItem<T>
	{
		public ChangeItem()
		{
		}

		public ChangeItem(T defaultValue)
		{
			OldValue = defaultValue;
			NewValue = defaultValue;
		}

		public T OldValue { get; set; }

		public T NewValue { get; set; }
	}
}
