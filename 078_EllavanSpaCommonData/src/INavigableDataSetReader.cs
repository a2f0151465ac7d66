namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Reader that can also seek: positions come from GetPosition and go back to SetPosition.
	/// </summary>
	public interface INavigableDataSetReader<out T, TPosition>:IDataSetReader<T>, INavigable<TPosition>
	{
	}
}
