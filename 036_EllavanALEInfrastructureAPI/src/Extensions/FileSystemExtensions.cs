/*
 * Converts paths between local drive form and administrative-share form for a named computer,
 * tests directories for emptiness through an IFileManager, and checks that a native library exists
 * in the x64 or x86 subfolder before adding that subfolder to the process DLL search path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Services;

namespace Ellavan.ALE.Infrastructure.API.Extensions
{
    public static class FileSystemExtensions
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Turns "C:\Data" on computer "srv" into "\\srv\C$\Data"; a path that contains '@' is
        /// returned unchanged.
        /// </summary>
        public static string MakeRemotePath(this string path, string computerName)
        {
            if (path.Contains("@"))
                return path;

            path = path.Replace(':', '$');
            return Path.Combine(@"\\" + computerName, path);
        }

        public static string MakeLocalPath(this string path)
        {
            if (!path.Contains("@"))
                return path;

            path = path.Replace('$', ':');
            // Drops everything up to and including the first backslash found from index 2, which
            // is the host segment after the two leading backslashes, leaving the drive-relative
            // part.
            return path.Substring(path.IndexOf('\\', 2) + 1);
        }

        public static bool IsDirectoryEmpty(this IFileManager fileManager, string directoryPath)
        {
            return fileManager.GetFiles(directoryPath).IsEmpty() &&
                   fileManager.GetFolders(directoryPath).IsEmpty();
        }

        public static void VerifyLibrary(this IFileManager fileManager, string libraryDirectory, string libraryName)
        {
            var platformDirectory = Path.Combine(libraryDirectory, Environment.Is64BitOperatingSystem ? "x64" : "x86");
            var libraryPath = Path.Combine(platformDirectory, libraryName);
            if (!fileManager.IsFileExists(libraryPath))
                throw new AleException("Library is missing: " + libraryName);

            if (!SetDllDirectory(platformDirectory))
                Utils.ThrowForLastWin32Error("Set DLLs directory error for library: " + libraryName);
        }
    }
}
