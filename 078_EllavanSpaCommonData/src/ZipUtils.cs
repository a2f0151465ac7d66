/*
 * Static helpers for building and reading zip archives. Each file is added by writing an entry
 * header that carries its uncompressed size, then copying its bytes into the archive stream. A
 * whole directory is walked recursively, with entry names made relative to the root, and a map
 * from full path to entry name is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Compression;
namespace Ellavan.Spa.Common.Data
{
	public static class ZipUtils
	{
		public static void AddFileToZip(string fileName, string entryName, ZipArchiveStream output)
		{
			if (output == null) throw new ArgumentNullException("output");
			ZipArchiveEntry zipEntry;
			using (var file = File.Open(fileName, FileMode.Open, FileAccess.Read))
			{
				zipEntry = new ZipArchiveEntry(entryName, false);
				zipEntry.UnCompressedSize = file.Length;
				// The entry must be put before copying, so the bytes that follow are stored under
				// it.
				output.PutNextEntry(zipEntry);
				StreamUtils.CopyTo(file, output, 4096);
			}
		}

		public static ZipArchiveEntry GetFileEntry(ZipArchiveFile zipFile, string entryName)
		{
			if (zipFile == null) throw new ArgumentNullException("zipFile");
			var entry = zipFile.GetEntry(entryName);
			// Missing entries and directory entries both yield null, so callers only ever get file
			// entries.
			return entry == null || entry.IsDirectory ?
				null :
				entry;
		}

		public static void CreateZip(string fileName)
		{
			// Creates an empty file, truncating any existing one, and closes it at once.
			using (File.Create(fileName))
			{
			}
		}

		public static IDictionary<string, string> AddDirectoryToArchive(string directory, string archive, string pass)
		{
			if (directory == null) throw new ArgumentNullException("directory");

			var archiveStream = new ZipArchiveStream(archive, CompressionMode.Update, true);
			
			using (archiveStream)
			{
				var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				var pos = CalcStartPositionForRelativePaths(directory);
				AddDirectoryToArchiveHelper(archiveStream, files, directory, pos);
				return files;
			}
		}
		static void AddDirectoryToArchiveHelper(ZipArchiveStream archiveStream, IDictionary<string, string> files, string directory, int startPosition)
		{
			var fileNames = Directory.GetFiles(directory);

			foreach (var fileName in fileNames)
			{
				var buffer = new byte[4096];
				var entryName = ZipArchiveEntry.CleanEntryName(fileName.Substring(startPosition));
				var fileInfo = new FileInfo(fileName);

				var zipEntry = new ZipArchiveEntry(entryName, false)
				               	{
				               		UnCompressedSize = fileInfo.Length,
				               		ModifiedTime = fileInfo.LastWriteTime
				               	};

				archiveStream.PutNextEntry(zipEntry);

				using (var reader = File.OpenRead(fileName))
				{
					reader.CopyTo(archiveStream, buffer);
				}

				// Keys compare ignoring case, and adding a path that is already present throws.
				files.Add(fileName, entryName);
			}

			var directoryNames = Directory.GetDirectories(directory);

			// Subdirectories reuse the same start position, so entry names stay relative to the
			// top directory.
			foreach (var directoryName in directoryNames)
				AddDirectoryToArchiveHelper(archiveStream, files, directoryName, startPosition);
		}

		public static void CreateZip(string fileName, IDictionary<string, string> sourceFileNames)
		{
			if (sourceFileNames == null) throw new ArgumentNullException("sourceFileNames");
			using (var archiveStream = new ZipArchiveStream(fileName, CompressionMode.Update, true))
			{
				// Keys are entry names and values are source file paths, the reverse of the map
				// that AddDirectoryToArchive returns.
				foreach (var sourceFileName in sourceFileNames)
					AddFileToZip(sourceFileName.Value, sourceFileName.Key, archiveStream);
			}
		}

		public static ResourceWrapper<FileStream> OpenZip(string file, FileAccess fileAccess)
		{
			// FileShare.None allows no other sharing while this stream stays open.
			return WrappersHelper.CreateResourceWrapper(File.Open(file, FileMode.Open, fileAccess, FileShare.None), true);
		}

		public static ResourceWrapper<ZipArchiveStream> OpenZipOutputStream(string file)
		{
			return WrappersHelper.CreateResourceWrapper(new ZipArchiveStream(file, CompressionMode.Update, true), true);
		}

		/// <summary>
		/// Index just past the root plus a separator: for C:\data (length 7) it is 8, and for
		/// C:\data\ it is also 8, so C:\data\a\b.txt becomes a\b.txt.
		/// </summary>
		static int CalcStartPositionForRelativePaths(string path)
		{
			var result = path.Length;

			if (!path.EndsWith(@"\", StringComparison.OrdinalIgnoreCase) &&
			    !path.EndsWith("/", StringComparison.OrdinalIgnoreCase))
				result++;

			return result;
		}
	}
}
