/*
 * Permanent root storage whose subfolders act as per-session sub-storages. A sub-storage name is
 * accepted only when its length equals that of a GUID string, and each accepted name maps to a
 * same-named folder under the root path. The root offers no file storage of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib.StateInTime.Library.Common.FileStorage;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    public class SitAuditedSystemStorage : PermanentStorage
    {
        /// <summary>
        /// The storage is named by the last folder of its path.
        /// </summary>
        public SitAuditedSystemStorage(string path)
            : base(path, System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)))
        {
        }

        /// <summary>
        /// The root holds only session folders, so it exposes no files directly.
        /// </summary>
        public override IFileStorage GetFileStorage()
        {
            throw new NotSupportedException();
        }

        public override IStorage GetSubStorage(string subStorageName)
        {
            // Invalid names throw before any path is built; the folder itself need not exist,
            // since the returned storage is only pointed at the path.
            EnsureValidSessionUid(subStorageName);

            var subStoragePath = GetStoragePath(subStorageName);

            return new SitSessionMonitoringPlanStorage(subStoragePath, subStorageName);
        }

        public override IEnumerable<IStorage> GetExistingSubStorages()
        {
            // A missing root yields an empty sequence rather than an exception.
            if (!Directory.Exists(this.Path))
                return Enumerable.Empty<IStorage>();

            // Only folder names of GUID length are listed: for example, a 36-character name is
            // listed, while a folder named "logs" is skipped.
            return Directory.GetDirectories(this.Path)
                .Select(System.IO.Path.GetFileName)
                .Where(IsSessionMonitoringPlanUid)
                .Select(a => new SitSessionMonitoringPlanStorage(GetStoragePath(a), a))
                .Cast<IStorage>();
        }

        private string GetStoragePath(string sitId)
        {
            return System.IO.Path.Combine(this.Path, sitId);
        }

        private void EnsureValidSessionUid(string sitId)
        {
            if (IsSessionMonitoringPlanUid(sitId))
                return;

            throw new ArgumentException("Unable to locate StateInTime storage. Reason: Invalid must SIT be unique id. Path: " +
                                        this.Path + ".", nameof(sitId));
        }

        private bool IsSessionMonitoringPlanUid(string sitId)
        {
            // Only the length is compared, not the format, so any 36-character name passes.
            return (sitId.Length == Guid.Empty.ToString().Length);
        }
    }
}
