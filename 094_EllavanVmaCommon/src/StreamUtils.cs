/*
 * Flushes a FileStream and can also force the OS to write its cached data to the physical disk.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Ellavan.Vma.Common
{
	public static class StreamUtils
	{
		public static void Flush(this FileStream stream, Boolean flushToDisk)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			stream.Flush();

			if (flushToDisk)
			{
				FlushToDisk(stream);
			}
		}

		public static void FlushToDisk(FileStream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// A false return throws Win32Exception, which carries the last Win32 error.
			if (!NativeMethods.FlushFileBuffers(stream.SafeFileHandle))
			{
				throw new Win32Exception();
			}
		}
	}
}
