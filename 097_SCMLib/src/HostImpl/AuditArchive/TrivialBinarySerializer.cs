/*
 * Treats a byte array as its own serialized form: ToByteArray returns the same array, and
 * ReadFromStream copies the remaining stream into a single array, yielded as one element.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common;
using SCMLib.Streams.Util;
using System.IO;

namespace SCMLib.HostImpl.AuditArchive
{
	public class TrivialBinarySerializer : IBinarySerializer<byte[]>, IBinaryProvider<byte[]>
	{
		public IEnumerable<byte[]> ReadFromStream(Stream stream)
		{
			int b;
			using (var memoryStream = new MemoryStream())
			{
				while ((b = stream.ReadByte()) != -1)
					memoryStream.WriteByte((byte)b);
				return new[] { memoryStream.ToArray() };
			}
		}

		public byte[] ToByteArray(byte[] obj)
		{
			return obj;
		}
	}
}
