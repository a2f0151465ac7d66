using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Common.Compression
{
	/// <summary>
	/// An archive opened for reading by name: lists its entries and opens them one by one.
	/// The file stays open, shared for reading, until Dispose.
	/// </summary>
	public class ZipArchiveFile : IDisposable
	{
		private readonly System.IO.Compression.ZipArchive _archive;

		public ZipArchiveFile(string fileName)
		{
			var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			try
			{
				// An empty file (a storage just created) is an archive without entries.
				_archive = stream.Length == 0
					? null
					: new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read, false);
			}
			finally
			{
				if (_archive == null) stream.Dispose();
			}
		}

		public IEnumerable<ZipArchiveEntry> GetEntries()
		{
			if (_archive == null) return Enumerable.Empty<ZipArchiveEntry>();
			return _archive.Entries.Select(entry => new ZipArchiveEntry(entry));
		}

		/// <summary>
		/// The entry with the given name (compared after CleanEntryName, without case), or null.
		/// </summary>
		public ZipArchiveEntry GetEntry(string entryName)
		{
			string name = ZipArchiveEntry.CleanEntryName(entryName);
			return GetEntries().FirstOrDefault(entry => string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Opens the named entry for reading; the stream reads from this archive, so it is used
		/// before the archive is disposed.
		/// </summary>
		public Stream GetInputStream(string entryName)
		{
			ZipArchiveEntry entry = GetEntry(entryName);
			if (entry == null) throw new FileNotFoundException(entryName);
			return entry.Entry.Open();
		}

		public void Dispose()
		{
			if (_archive != null) _archive.Dispose();
		}
	}
}
