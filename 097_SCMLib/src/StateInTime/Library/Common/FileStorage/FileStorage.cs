/*
 * Implements IFileStorage over one flat directory given by IStorage, mapping bare file names onto
 * paths under storage.Path with System.IO calls. GetFilePath is the shared step: it combines name
 * and directory and, depending on a FileExpectation, throws InvalidOperationException when the
 * file is missing or already present. Reads require the directory to exist, while writes create it
 * on demand through IStorage.Create, so a fresh storage needs no setup before its first OpenWrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib.StateInTime.Library.Common.Storage;

namespace SCMLib.StateInTime.Library.Common.FileStorage
{
    public class FileStorage : IFileStorage
    {
        private readonly IStorage storage;

        public FileStorage(IStorage storage)
        {
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));
            this.storage = storage;
        }

        public bool IsFileExists(string filename)
        {
            // Default expectation never throws; File.Exists simply returns false when the file or
            // its directory is absent.
            return File.Exists(GetFilePath(filename, FileExpectation.Default));
        }

        public IEnumerable<string> GetExistingFiles()
        {
            if (!storage.Exists)
                return Enumerable.Empty<string>();
            // Only top-level files are listed, and names are stripped back to the file name so
            // they can be passed straight into the other methods.
            return Directory.GetFiles(storage.Path).Select(Path.GetFileName);
        }

        public void DeleteFile(string filename)
        {
            File.Delete(GetFilePath(filename, FileExpectation.Exist));
        }

        public void DeleteAllFiles()
        {
            // Directory.GetFiles fills its array before enumeration starts, so deleting files
            // inside the loop does not disturb the iteration; a missing directory yields no names
            // and nothing is deleted.
            foreach (var file in GetExistingFiles())
            {
                DeleteFile(file);
            }
        }

        public void RenameFile(string oldFilename, string newFilename)
        {
            var oldFileName = GetFilePath(oldFilename, FileExpectation.Exist);
            // The ShouldNot check refuses to overwrite: an existing destination raises
            // InvalidOperationException before File.Move runs.
            var newFileName = GetFilePath(newFilename, FileExpectation.ShouldNot);
            File.Move(oldFileName, newFileName);
        }

        public FileStream OpenRead(string filename)
        {
            // Checked before the path so a missing directory is reported as a storage error rather
            // than as a missing file.
            EnsureStorageExists();
            return File.OpenRead(GetFilePath(filename, FileExpectation.Exist));
        }

        public FileStream OpenWrite(string filename)
        {
            CreateStorageIfNeeded();
            // File.OpenWrite creates the file if needed but does not truncate it; bytes beyond
            // what the caller writes keep their old contents.
            return File.OpenWrite(GetFilePath(filename, FileExpectation.Default));
        }

        private string GetFilePath(string filename, FileExpectation expectation)
        {
            var path = Path.Combine(storage.Path, filename);

            // Default has no case, so it skips both existence checks and returns the combined path
            // as is.
            switch (expectation)
            {
                case FileExpectation.ShouldNot:
                    if (File.Exists(path))
                        throw new InvalidOperationException("File " + path +
                                                            " is not supposed to exist in that context");
                    break;

                case FileExpectation.Exist:
                    if (!File.Exists(path))
                        throw new InvalidOperationException("File " + path + " must exist in that context");
                    break;
            }
            return path;
        }

        private void EnsureStorageExists()
        {
            if (!storage.Exists)
                throw new InvalidOperationException("Storage " + storage.Path +
                                                    " do not exists but must exist in that context");
        }

        private void CreateStorageIfNeeded()
        {
            if (!storage.Exists)
                storage.Create();
        }

        /// <summary>
        /// Selects which existence check GetFilePath applies before returning a path.
        /// </summary>
        private enum FileExpectation
        {
            Default = 0,
            ShouldNot = 1,
            Exist = 2
        }
    }
}
