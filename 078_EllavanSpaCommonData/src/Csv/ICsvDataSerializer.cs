/*
 * Cloneable object serializer for CSV records, with a settable field separator.
 */
namespace Ellavan.Spa.Common.Data.Csv
{
	public interface ICsvDataSerializer<T>:IObjectSerializer<T>, ICloneable<ICsvDataSerializer<T>>
	{
		string Separator
		{
			get;
			set;
		}
	}
}
