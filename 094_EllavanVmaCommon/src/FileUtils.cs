/*
 * Helpers that create a file together with its parent directory, and create a directory when it is
 * missing.
 */
using System.IO;

namespace Ellavan.Vma.Common
{
    public static class FileUtils
    {
        #region Public Methods 

        public static FileStream CreateNewFile(string fileName, FileAccess access, FileShare share,
            FileOptions options, int buffSize = 4096)
        {
            // The folder is created first so the FileStream constructor does not fail on a missing
            // path; FileMode.Create overwrites any existing file.
            CreateDirectory(Path.GetDirectoryName(fileName));
            return new FileStream(fileName, FileMode.Create, access, share, buffSize, options);
        }

        public static void CreateDirectory(string path, bool checkIsExists = true)
        {
            // With checkIsExists false the existence check is skipped.
            if (!checkIsExists || !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        #endregion Public Methods 
    }
}
