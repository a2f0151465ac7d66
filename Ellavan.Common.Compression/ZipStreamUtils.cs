using System;
using System.IO;

namespace Ellavan.Common.Compression
{
	public static class ZipStreamUtils
	{
		/// <summary>
		/// Copies the rest of the source into the destination through the given buffer.
		/// </summary>
		public static void Copy(Stream source, Stream destination, byte[] buffer)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			if (buffer == null) throw new ArgumentNullException("buffer");
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
				destination.Write(buffer, 0, read);
		}
	}
}
