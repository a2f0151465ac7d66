/*
 * Declares the application's settings as properties with a PropertyChanged event, so listeners can
 * react to changes; most are read-write, but log verbosity, the update URI and the remote flag are
 * read-only.
 */
using System.ComponentModel;
using Ellavan.ALE.Infrastructure.API.Logging;

namespace Ellavan.ALE.Infrastructure.API.Application
{
    public interface ISettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Unsigned 16-bit, so the range cannot be negative and tops out at 65535.
        /// </summary>
        ushort ExaminingDaysRange { get; set; }

        bool ScanAllDCs { get; set; }

        bool FastExamine { get; set; }

        bool RequiredEula { get; set; }

        bool UsageStatistics { get; set; }

        string LicenseFileName { get; set; }

        
        VerbosityLevel LogVerbosity { get; }


        string UpdateVersion { get; set; }

        string UpdateVersionUri { get; }

        bool SkipUnknownIPs { get; set; }

        bool IsRemotely { get; }
    }
}
