using System.ComponentModel;
using System.IO;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Logging;

namespace Security.Tests.AleInfrastructure
{
    // The program folder of an ALE run, laid out in a temporary folder.
    internal sealed class TempApplicationDirectory : IApplicationDirectory
    {
        public TempApplicationDirectory(string root) { ApplicationFolder = root; }

        public string ApplicationFolder { get; }
        public string LogsFolder => Path.Combine(ApplicationFolder, ApplicationDirectory.LogsFolderName);
        public string ResultsFolder => Path.Combine(ApplicationFolder, ApplicationDirectory.ResultsFolderName);
        public string ExaminersFolder => Path.Combine(ApplicationFolder, ApplicationDirectory.ExaminersFolderName);
        public string LibrariesFolder => Path.Combine(ApplicationFolder, ApplicationDirectory.LibrariesFolderName);
        public string CommonFolder => Path.Combine(ApplicationFolder, ApplicationDirectory.CommonFolderName);
    }

    // The settings the program registers before bootstrapping (the Executor's SettingsStore).
    internal sealed class TestSettings : ISettings
    {
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public ushort ExaminingDaysRange { get; set; } = 1;
        public bool ScanAllDCs { get; set; }
        public bool FastExamine { get; set; }
        public bool RequiredEula { get; set; }
        public bool UsageStatistics { get; set; }
        public string LicenseFileName { get; set; }
        public VerbosityLevel LogVerbosity { get; set; } = VerbosityLevel.Debug;
        public string UpdateVersion { get; set; }
        public string UpdateVersionUri => null;
        public bool SkipUnknownIPs { get; set; }
        public bool IsRemotely => false;
    }
}
