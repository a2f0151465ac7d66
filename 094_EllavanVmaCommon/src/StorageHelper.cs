/*
 * Lists the files that sit next to a storage root file and splits them into storage files and all
 * others. A storage file is any file whose path begins with the root file's path. Both lists are
 * sorted in descending string order. FilterFilesByExtension can then narrow either list by
 * extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Vma.Common
{
    public static class StorageHelper
    {
		public static IEnumerable<string> GetAllFilesInStorageDirectory(string storageRootFile)
		{

			var storageRootFolder = Path.GetDirectoryName(storageRootFile);

			// GetDirectoryName gives null or empty for a root path or a bare name, so no folder
			// can be searched.
			if (string.IsNullOrEmpty(storageRootFolder))
			{
				throw new InvalidOperationException("Incorrect storage root file name");
			}


			// Only the folder itself is listed, not its subfolders.
			var files = Directory.GetFiles(storageRootFolder);
			return files;
		}

		public static IEnumerable<string> GetStorageFiles(string storageRootFile)
		{
			var files = GetAllFilesInStorageDirectory(storageRootFile)
								.Where(file => IsStorageFile(file, storageRootFile))
								.OrderByDescending(i => i)
								;
			return files;
		}

		public static IEnumerable<string> GetNotStorageFiles(string storageRootFile)
		{
			var files = GetAllFilesInStorageDirectory(storageRootFile)
								.Where(file => !IsStorageFile(file, storageRootFile))
								.OrderByDescending(i => i)
								;
			return files;
		}

		public static IEnumerable<string> FilterFilesByExtension(this IEnumerable<string> files, string extension)
		{
			return files.Where(i => IsFileExtensionMatched(i, extension));
		}

		private static bool IsStorageFile(string fileName, String storageRootFileName)
		{

			// An ordinal, case-sensitive prefix test. For root "d\s.dat", both "d\s.dat" itself
			// and "d\s.dat.002" count as storage files.
			return fileName.IndexOf(storageRootFileName, StringComparison.Ordinal) == 0;
		}

		/// <summary>
		/// "a.snp" matches "snp" or ".snp", case-sensitively.
		/// </summary>
		private static bool IsFileExtensionMatched(string fileName, String extension)
		{
			// SnapshotHelper gives its extensions without the dot that GetExtension keeps.
			return Path.GetExtension(fileName).TrimStart('.') == extension.TrimStart('.');
		}
	}
}
