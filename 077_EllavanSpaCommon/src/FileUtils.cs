namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class FileUtils
    {
        public static string PathCombine(params string[] paths)
        {
            return System.IO.Path.Combine(paths);
        }

        /// <summary>
        /// Throws FileNotFoundException where the file is missing.
        /// </summary>
        public static void CheckFileIsExists(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
            {
                throw new System.IO.FileNotFoundException("File not found: " + fileName, fileName);
            }
        }

        /// <summary>
        /// Extension of the file written instead of the target when a file is created by temp.
        /// </summary>
        private const string TempFileExtension = ".tmp";

        /// <summary>
        /// Creates missing parent folders first, and overwrites any file already there. With
        /// isCreateByTemp the file is written as fileName + ".tmp", which a reader promotes to the
        /// target name.
        /// </summary>
        public static FileStream CreateNewFile(string fileName, bool isCreateByTemp, FileAccess access, FileShare share)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            CreateDirectory(GetParentDirectory(fileName), true);
            string path = isCreateByTemp ? fileName + TempFileExtension : fileName;
            return new FileStream(path, FileMode.Create, access, share);
        }

        /// <summary>
        /// Opens the file, or creates it together with its missing parent folders.
        /// </summary>
        public static FileStream OpenOrCreateFile(string fileName, FileAccess access, FileShare share)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            CreateDirectory(GetParentDirectory(fileName), true);
            return new FileStream(fileName, FileMode.OpenOrCreate, access, share);
        }

        /// <summary>
        /// With checkIsExists false the existence check is skipped; Directory.CreateDirectory does
        /// nothing for a folder that already exists.
        /// </summary>
        public static void CreateDirectory(string path, bool checkIsExists)
        {
            if (!string.IsNullOrEmpty(path) && (!checkIsExists || !Directory.Exists(path)))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// With checkIsExists a missing file is not an error.
        /// </summary>
        public static void DeleteFile(string fileName, bool checkIsExists)
        {
            if (!checkIsExists || File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// With recursive the folder is removed with all its contents.
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        /// <summary>
        /// The folder holding the path; a trailing separator is ignored, so "data\set1\" gives
        /// "data".
        /// </summary>
        public static string GetParentDirectory(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            return Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>
        /// Files of the folder whose names fit the template: each "?" part matches any text.
        /// </summary>
        public static IEnumerable<string> GetFiles(string folder, FileNameTemplate template, SearchOption searchOption)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            string pattern = string.Concat(template.Parts.Select(x => x == "?" ? "*" : x)) + template.Extension;
            return Directory.GetFiles(folder, pattern, searchOption);
        }
    }
}
