/*
 * Treats a directory as a container whose child directories are session storages. It lists the
 * existing children, builds new child storages by name, and deletes the whole tree. Children are
 * always removed before the directory itself. This level holds no files of its own, so asking for
 * a file storage throws NotSupportedException.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib.StateInTime.Library.Common.FileStorage;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    public class SitSessionMonitoringPlanStorage : ConstantPathStorage
    {
        public SitSessionMonitoringPlanStorage(string path, string name)
            : base(path, name)
        {
        }

        #region overrides

        /// <summary>
        /// Children are deleted first because Directory.Delete without the recursive flag only
        /// removes an empty directory. A directory that is already missing is skipped without
        /// error.
        /// </summary>
        public override void Delete()
        {
            foreach (var storage in GetExistingSubStorages())
            {
                storage.Delete();
            }

            if (Directory.Exists(this.Path))
            {
                Directory.Delete(this.Path);
            }
        }

        public override IFileStorage GetFileStorage()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Only builds the child path. Nothing is created or checked on disk, and an empty or null
        /// name is rejected with ArgumentException.
        /// </summary>
        public override IStorage GetSubStorage(string subStorageName)
        {
            return new SitSessionStorage(CreatePath(subStorageName), subStorageName);
        }

        /// <summary>
        /// A missing root yields an empty sequence instead of throwing. Any child directory whose
        /// name contains SsEventLogFileName is left out, so it is never returned or deleted as a
        /// session.
        /// </summary>
        public override IEnumerable<IStorage> GetExistingSubStorages()
        {
            return Directory.Exists(Path) == false
                ? Enumerable.Empty<IStorage>()
                : Directory.GetDirectories(this.Path)
                    .Select(System.IO.Path.GetFileName)
                    .Where(a => a.Contains(SitFileStructureHelper.SsEventLogFileName) == false)
                    .Select(a => new SitSessionStorage(CreatePath(a), a)).Cast<IStorage>();
        }

        #endregion

        #region private CreatePath(), VerifyPath()

        private string CreatePath(string localPath)
        {
            VerifyPath(localPath);
            return System.IO.Path.Combine(this.Path, localPath);
        }

        /// <summary>
        /// Only null or empty names are rejected; other strings go straight into Path.Combine.
        /// </summary>
        private void VerifyPath(string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                throw new System.ArgumentException("localPath", "Path can't be empty.");
            }
        }

        #endregion
    }
}
