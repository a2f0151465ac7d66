/*
 * Untyped result row whose properties are fetched by name and returned as the requested type T.
 */
namespace Ellavan.ALE.Services.API.Queries.Common
{
	public interface IQueryObject
	{
		T GetValue<T>(string propertyName);
	}
}
