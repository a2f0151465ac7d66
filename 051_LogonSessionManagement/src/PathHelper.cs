/*
 * Builds a path from a data directory, a new random GUID folder and a version string, and reads a
 * path's parent directory.
 */
using System;
using System.IO;


internal static class PathHelper
{
	public static string CreateTempFilePath(string commonAppDataPath, string assemblyVersionString)
	{
		Guid assemblyGuid = Guid.NewGuid();
		string combinedPath = Path.Combine(commonAppDataPath, assemblyGuid.ToString());
		string parsedString = string.Format("{0}\\{1}", combinedPath, assemblyVersionString);
		return parsedString;
	}

	public static string GetDirectoryName(string path)
	{
		FileInfo _fi = new FileInfo(path);

		string dir = _fi.DirectoryName;

		return dir;
	}
}
