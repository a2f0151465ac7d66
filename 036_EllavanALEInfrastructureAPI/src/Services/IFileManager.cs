/*
 * Wraps file and folder operations behind one interface: listing, reading and writing text,
 * copying, moving, deleting, existence checks, timestamps and temporary file names.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ALE.Infrastructure.API.Services
{
    public interface IFileManager
    {
        string GetTempFileName();

        string[] GetFiles(string path);

        string[] GetFolders(string path);

        void Delete(string path);

        IEnumerable<string> ReadFileLines(string path);

        string ReadFile(string path);

        void WriteFileLines(string path, IEnumerable<string> lines);

        void WriteFile(string path, string text);

        void Open(string path);

        bool IsDirectoryExists(string path);

        bool IsFileExists(string path);

        /// <summary>
        /// Takes its timeout in whole seconds for waiting until the file at path exists.
        /// </summary>
        void WaitExistingFile(string path, int timeoutInSeconds);

        void CreateDirectory(string path);

        /// <summary>
        /// Both timestamp methods return UTC values.
        /// </summary>
        DateTime GetLastWriteTimeUtc(string path);

        DateTime GetCreationTimeUtc(string path);

        void Copy(string sourceFileName, string destFileName);

        void Move(string sourceFileName, string destFileName);
    }
}
