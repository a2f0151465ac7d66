/*
 * Writes one value to, or reads one value from, a stream using a given encoding.
 */
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
	public interface IObjectSerializer<T>
	{
		void Serialize(Stream stream, Encoding encoding, T value);

		T Deserialize(Stream stream, Encoding encoding);
	}
}
