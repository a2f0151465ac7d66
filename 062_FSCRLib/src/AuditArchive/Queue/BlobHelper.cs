/*
 * Deserializes items from an in-memory byte blob, with overloads for both serializer interfaces.
 * ReadBlobList keeps reading until the stream is exhausted and collects every result. ReadBlob
 * expects at most one item: it returns default(T) for none, returns the item for exactly one, and
 * throws InvalidOperationException for more.
 */
using FSCRLib.Streams.Util;
using System;
using System.Collections.Generic;
using System.IO;

namespace FSCRLib.AuditArchive.Queue
{
	internal class BlobHelper
	{
		internal static T ReadBlob<T>(IBinarySerializer<T> serializer, byte[] blob)
		{
			return ReadBlob(serializer, blob, 0, blob.Length);
		}

		internal static T ReadBlob<T>(IBinarySerializer<T> serializer, byte[] blob, int offset, int count)
		{
			var list = ReadBlobList(serializer, blob, offset, count);
			if (list.Count == 1)
				return list[0];
			if (list.Count == 0)
				return default(T);
			throw new InvalidOperationException();
		}

		internal static List<T> ReadBlobList<T>(IBinarySerializer<T> serializer, byte[] blob, int offset, int count)
		{
			List<T> chunk = null;
			var result = new List<T>();

			// The stream covers only blob[offset .. offset+count), and Position counts from the
			// slice start. Each ReadFromStream call must advance the position for the loop to end.
			using (var ms = new MemoryStream(blob, offset, count))
			while (ms.Position < ms.Length)
			{
				// One call can yield several items, and all of them are appended in order.
				var items = new List<T>(serializer.ReadFromStream(ms));

				chunk = items;
				result.AddRange(chunk);
			}

			return result;
		}

		internal static T ReadBlob<T>(IBinarySerializer2<T> serializer, byte[] blob)
		{
			var list = ReadBlobList(serializer, blob);
			if (list.Count == 1)
				return list[0];
			if (list.Count == 0)
				return default(T);
			throw new InvalidOperationException();
		}

		internal static List<T> ReadBlobList<T>(IBinarySerializer2<T> serializer, byte[] blob)
		{
			var result = new List<T>();

			using (var ms = new MemoryStream(blob))
			while (ms.Position < ms.Length)
			{
				// A fresh input conveyer reads exactly one item per pass. A null item stops the
				// loop and leaves any remaining bytes unread.
				using (var inp = serializer.GetInputConveyer(ms))
				{
					var item = inp.Read();
					if (item == null)
						break;

					result.Add(item);
				}
			}

			return result;
		}
	}
}
