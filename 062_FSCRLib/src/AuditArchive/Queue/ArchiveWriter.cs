/*
 * Appends raw byte arrays to a zip archive that holds a single entry named after the archive file
 * itself. PassThroughBinaryProvider hands the bytes to ZipWriter unchanged. The ZipWriter is
 * created lazily under a lock on the first Write or Flush, so constructing this object creates no
 * writer.
 */
using FSCRLib.Streams.Util.Writers;
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace FSCRLib.AuditArchive.Queue
{
	internal class ArchiveWriter : Streams.Util.IOutputConveyer<byte[]>, IDisposable
	{
		private ZipWriter<byte[]> writer;
		private string fullPath;
		private bool initialized;
		private object syncRoot = new object();

		public ArchiveWriter(string fullpath)
		{
			fullPath = fullpath;
		}

		public string FullPath =>
			fullPath;

		/// <summary>
		/// The invariant culture keeps the generated name independent of the machine locale, so
		/// ArchiveReader rebuilds exactly the same name.
		/// </summary>
		internal static string ConstructName(int id)
		{
			return string.Format(CultureInfo.InvariantCulture, v.mv(912388679), id);
		}

		private void EnsureInitialized()
		{
			var lockObj = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObj, ref lockTaken);
				if (initialized)
					return;

				writer = new ZipWriter<byte[]>(
					fullPath,
					new PassThroughBinaryProvider());

				// All later writes go into this one entry, named after the archive's file name.
				writer.PutEntry(
					Path.GetFileName(fullPath));

				initialized = true;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(lockObj);
			}
		}

		public void Write(byte[] data)
		{
			EnsureInitialized();
			writer.Write(data);
		}

		public void Flush()
		{
			// Flushing before any write still initializes the writer and its entry.
			EnsureInitialized();
			writer.Flush();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The writer is null when neither Write nor Flush was ever called, so there is nothing
			// to release.
			if (!disposing || writer == null)
				return;

			writer.Dispose();
		}

		private sealed class PassThroughBinaryProvider : Streams.Util.IBinaryProvider<byte[]>
		{
			public byte[] ToByteArray(byte[] data)
			{
				return data;
			}
		}
	}
}
