using System;
using System.Linq;
using System.Globalization;
using System.IO;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Reports
{
    /// <summary>
    /// Represents accessor to the SPSnapshot data storage which can be used to validate/move/delete SPSnapshot outside of snapshot service
    /// </summary>
    [Serializable]
    public partial class SPSnapshot : ISnapshotAccessor
    {
        /// <summary>
        /// it should not be used!!! it's just stub to get rid of problems with casting serialized snapshot in edit view
        /// </summary>
        /// <returns></returns>
        private static IObjectSerializer<T> GetDefaultSerializer<T>() where T : class
        {
            // Creates a new JSON serializer on every call; nothing is cached between calls.
            return new JsonObjectSerializer<T>();
        }

        /// <summary>
        /// Represents the snapshot parameter struct
        /// </summary>
        [Serializable]
        public struct Parameters : IEquatable<Parameters>
        {
            /// <summary>
            /// SPSnapshot storage parent directory path. Server.offline and Server.edit subdirectories will be created under this one by default
            /// </summary>
            public string StoragePath { get; set; }

            /// <summary>
            /// Custom name for Farm.dat file
            /// </summary>
            public string FarmFileName { get; set; }

            /// <summary>
            /// Custom name for Webapps.dat file
            /// </summary>
            public string WebAppsFileName { get; set; }

            /// <summary>
            /// Custom name for Sitecollections.dat file
            /// </summary>
            public string SiteCollectionsFileName { get; set; }

            /// <summary>
            /// Custom name for Servers.dat file
            /// </summary>
            public string ServersFileName { get; set; }

            /// <summary>
            /// Determines whether the specified Parameters contain the same data
            /// </summary>
            /// <param name="other">The Parameter to compare with the current Parameter.</param>
            /// <returns></returns>
            public bool Equals(Parameters other)
            {
                // All five fields are compared ordinally and ignoring case, so paths differing
                // only in letter case count as equal. String.Compare treats two nulls as equal and
                // a null as less than any string.
                return String.Compare(StoragePath, other.StoragePath,
                                      StringComparison.OrdinalIgnoreCase) == 0 &&
                       String.Compare(FarmFileName, other.FarmFileName, StringComparison.OrdinalIgnoreCase) == 0 &&
                       String.Compare(WebAppsFileName, other.WebAppsFileName, StringComparison.OrdinalIgnoreCase) == 0 &&
                       String.Compare(SiteCollectionsFileName, other.SiteCollectionsFileName,
                                      StringComparison.OrdinalIgnoreCase) == 0 &&
                       String.Compare(ServersFileName, other.ServersFileName,
                                      StringComparison.OrdinalIgnoreCase) == 0;
            }

            /// <summary>
            /// Provides the hash function.
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                return StoragePath.GetHashCode() ^ FarmFileName.GetHashCode() ^ WebAppsFileName.GetHashCode() ^
                       SiteCollectionsFileName.GetHashCode() ^ ServersFileName.GetHashCode();
            }

            /// <summary>
            /// Determines whether the specified object is equal to current object.
            /// </summary>
            /// <param name="obj">The object to compare with the current object.</param>
            /// <returns></returns>
            public override bool Equals(object obj)
            {
                // A boxed Parameters is the only match; null or any other type returns false.
                if (!(obj is Parameters))
                {
                    return false;
                }
                return Equals((Parameters)obj);
            }

            /// <summary>
            /// Determines whether the specified Parameters contain the same data
            /// </summary>
            /// <param name="lhs">The first Parameters</param>
            /// <param name="rhs">The second Parameters.</param>
            /// <returns></returns>
            public static bool operator ==(Parameters lhs, Parameters rhs)
            {
                // Both operators go through Equals, so they follow the same case-insensitive rule.
                return lhs.Equals(rhs);
            }

            /// <summary>
            /// Determines whether the specified Parameters do not contain the same data
            /// </summary>
            /// <param name="lhs">The first Parameters</param>
            /// <param name="rhs">The second Parameters.</param>
            /// <returns></returns>
            public static bool operator !=(Parameters lhs, Parameters rhs)
            {
                return !lhs.Equals(rhs);
            }
        }

        /// <summary>
        /// Not readonly, because MoveTo replaces it with the destination's parameters.
        /// </summary>
        private Parameters _parameters;

        /// <summary>
        /// Snapshot accessor constructor
        /// </summary>
        /// <param name="parameters"><see cref="Parameters"/></param>
        /// <param name="dataStorage">Snapshot storage</param>
        public SPSnapshot(Parameters parameters, IDataStorage<string, long> dataStorage)
        {
            // Parameters is a struct, so this stores a copy; later changes to the caller's value
            // do not reach this accessor.
            _parameters = parameters;

            _snapshotDs = dataStorage;
        }

        private readonly IDataStorage<string, long> _snapshotDs;

        /// <summary>
        /// Static and shared by all instances; static fields are not part of the serialized state.
        /// </summary>
        private static readonly global::Common.Logging.ILog _logger = global::Common.Logging.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates SPSnapshot on the filesystem
        /// </summary>
        public void Create()
        {
            _snapshotDs.Create();
        }

        /// <summary>
        /// Deletes SPSnapshot from the filesystem
        /// </summary>
        public void Delete()
        {
            _snapshotDs.Delete();
        }

        /// <summary>
        /// Gets the value indicates whether associated with object SPSnapshot exists on the filesystem
        /// </summary>
        public bool Exists
        {
            get { return _snapshotDs.Exists; }
        }

        /// <summary>
        /// Moves current SPSnapshot to the specified one
        /// </summary>
        /// <param name="dest">New SPSnapshot destination</param>
        /// <exception cref="System.ArgumentNullException">Specified dest is null</exception>
        /// <exception cref="System.ArgumentException">Specified dest is not the SPSnapshot</exception>
        public void MoveTo(ISnapshotAccessor dest)
        {
            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }

            _logger.Debug("MoveTo.start");

            // Only an SPSnapshot exposes the storage and parameters the move needs, so any other
            // accessor is rejected.
            var snapshotDest = dest as SPSnapshot;
            if (snapshotDest == null)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,
                                                          "Specified value is not the '{0}'", dest.GetType()), "dest");
            }

            _logger.Debug("MoveTo.deleting dest snapshot");
            // The destination storage is deleted before the move starts, so whatever it held is
            // gone from this point on.
            snapshotDest._snapshotDs.Delete();

            _logger.Debug("MoveTo.execute dest snapshot data store move");

            // The helper targets the destination's parent directory and keeps the destination's
            // own folder name, e.g. Path.GetFileName("D:\Snap\Server.edit") gives "Server.edit".
            var helper = new DataStorageMoveHelper(FileUtils.GetParentDirectory(snapshotDest._parameters.StoragePath)) { DestCustomName = Path.GetFileName(snapshotDest._parameters.StoragePath) };
            // The storage applies the helper to itself, so the move logic stays with the storage
            // type.
            _snapshotDs.Accept(helper);

            // Logged before the overwrite below, so this records the source path.
            _logger.DebugFormat(CultureInfo.InvariantCulture, "MoveTo.update parameters, {0}", this._parameters.StoragePath);
            // From here this accessor points at the destination path; the destination object keeps
            // the same parameters, so both refer to one location.
            _parameters = snapshotDest._parameters;
        }

        /// <summary>
        /// Validates current SPSnapshot
        /// </summary>
        /// <returns>true when data validation was successful, otherwise - false</returns>
        public bool Validate()
        {
            // Checks run in order: storage, farm, web apps, sites, servers. The first missing item
            // returns false and the rest are not checked.
            if (!Exists)
            {
                return false;
            }

            if (!GetFarmData().Exists)
            {
                return false;
            }

            if (!GetWebAppsData().Exists)
            {
                return false;
            }

            return GetSitesData().Exists && GetServersData().Exists;
        }

        /// <summary>
        /// Returns snapshot parameters
        /// </summary>
        /// <returns></returns>
        public Parameters GetParameters()
        {
            // Returns a copy of the struct, so changing it does not affect this accessor.
            return _parameters;
        }

        /// <summary>
        /// Returns snapshot data storage
        /// </summary>
        /// <returns></returns>
        public IDataStorage<string, long> GetDataStorage()
        {
            // Returns the same storage instance, so callers share it with this accessor.
            return _snapshotDs;
        }
    }
}
