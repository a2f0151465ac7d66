/*
 * Read-only zero-session settings: integer upload limit, upload quorum and maximum database id,
 * plus TimeSpan server lifetime and upload duration quorums.
 */
using System;

namespace SCMLib.StateInTime.Library.Common.Configuration.Interfaces
{
    public interface IZeroSessionSettings
    {
        int UploadLimit { get; }
        int UploadQuorum { get; }
        int MaxDatabaseId { get; }

        TimeSpan ServerLifetime { get; }
        TimeSpan UploadDurationQuorum { get; }
        TimeSpan InitialUploadDurationQuorum { get; }
    }
}
