/*
 * Decorates another IFileStorage so that a fixed set of file names is hidden: listings and
 * existence checks skip them, and opening or renaming onto or from them throws
 * InvalidOperationException before the target is called. Names are matched case-insensitively
 * using the invariant culture. DeleteFile and DeleteAllFiles are forwarded without any check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SCMLib.StateInTime.Library.Common.FileStorage
{
    public class ExcludingFileStorageWrapper : IFileStorage
    {
        private readonly IFileStorage target;
        /// <summary>
        /// Kept as the given sequence and enumerated afresh on every check, so a lazily produced
        /// sequence is re-evaluated each time.
        /// </summary>
        private readonly IEnumerable<string> excludedFiles;

        public ExcludingFileStorageWrapper(IFileStorage target, IEnumerable<string> excludedFiles)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (excludedFiles == null)
                throw new ArgumentNullException(nameof(excludedFiles));

            this.target = target;
            this.excludedFiles = excludedFiles;
        }

        public void DeleteAllFiles()
        {
            target.DeleteAllFiles();
        }

        public void DeleteFile(string filename)
        {
            target.DeleteFile(filename);
        }

        public IEnumerable<string> GetExistingFiles()
        {
            // Where is deferred, so the filtering runs only when the caller enumerates the result.
            return target.GetExistingFiles().Where(IsNotExcluded);
        }

        public bool IsFileExists(string filename)
        {
            // An excluded name reports false without asking the target, even if the file is
            // present there.
            if (IsNotExcluded(filename))
                return target.IsFileExists(filename);
            return false;
        }

        public FileStream OpenRead(string filename)
        {
            EnsureNotExcluded(filename);
            return target.OpenRead(filename);
        }

        public FileStream OpenWrite(string filename)
        {
            EnsureNotExcluded(filename);
            return target.OpenWrite(filename);
        }

        public void RenameFile(string oldFilename, string newFilename)
        {
            EnsureNotExcluded(oldFilename);
            // Both names are checked, so renaming to an excluded name is refused just like
            // renaming from one.
            EnsureNotExcluded(newFilename);
            target.RenameFile(oldFilename,newFilename);
        }

        private void EnsureNotExcluded(string filename)
        {
            if (IsExcluded(filename))
                throw new InvalidOperationException(
                    "File " + filename + " is invalid for read and write operations with this Storage");
        }

        private bool IsNotExcluded(string filename)
        {
            return !IsExcluded(filename);
        }

        private bool IsExcluded(string filename)
        {
            // A null filename matches no entry, because Equals returns false for null, so it is
            // never treated as excluded.
            return excludedFiles.Any(excluded => excluded.Equals(filename, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
