/*
 * Maps a key, together with a related path, to a file name.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface IKeyConverter<in TKey>
	{
		string GetFileName(string relatedPath, TKey key);
	}
}
