using System;

namespace Ellavan.Common.Compression
{
	/// <summary>
	/// One entry of a zip archive: its name, size and time. Entries read from an archive carry
	/// the archive's own entry; new ones are handed to ZipArchiveStream.PutNextEntry.
	/// </summary>
	public class ZipArchiveEntry
	{
		public ZipArchiveEntry(string name, bool deleteNeedsConfirmation)
		{
			if (name == null) throw new ArgumentNullException("name");
			Name = name;
			DeleteNeedsConfirmation = deleteNeedsConfirmation;
			ModifiedTime = DateTime.Now;
		}

		internal ZipArchiveEntry(System.IO.Compression.ZipArchiveEntry entry)
			: this(entry.FullName, false)
		{
			Entry = entry;
			UnCompressedSize = entry.Length;
			ModifiedTime = entry.LastWriteTime.LocalDateTime;
		}

		public string Name { get; private set; }

		public bool DeleteNeedsConfirmation { get; private set; }

		public long UnCompressedSize { get; set; }

		public DateTime ModifiedTime { get; set; }

		public bool IsDirectory
		{
			get { return Name.EndsWith("/", StringComparison.Ordinal); }
		}

		internal System.IO.Compression.ZipArchiveEntry Entry { get; private set; }

		/// <summary>
		/// Makes a relative entry name with forward slashes: drops a drive or share prefix and
		/// leading separators, so C:\data\a.txt becomes data/a.txt.
		/// </summary>
		public static string CleanEntryName(string name)
		{
			if (name == null) throw new ArgumentNullException("name");
			string result = name.Replace('\\', '/');
			if (result.StartsWith("//", StringComparison.Ordinal))
			{
				// \\server\share\path: the server and share are dropped.
				int server = result.IndexOf('/', 2);
				int share = server < 0 ? -1 : result.IndexOf('/', server + 1);
				result = share < 0 ? string.Empty : result.Substring(share + 1);
			}
			else if (result.Length >= 2 && result[1] == ':')
			{
				result = result.Substring(2);
			}
			return result.TrimStart('/');
		}
	}
}
