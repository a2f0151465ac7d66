using System.Configuration;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Logging;

namespace Ellavan.ALE
{
    /// <summary>
    /// The program's settings: the user's choices are kept in the user's settings file and saved
    /// on each change (PropertyChanged is raised by the base), the rest come from App.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase, ISettings
    {
        [UserScopedSetting, DefaultSettingValue("7")]
        public ushort ExaminingDaysRange
        {
            get { return (ushort)this[nameof(ExaminingDaysRange)]; }
            set { Set(nameof(ExaminingDaysRange), value); }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ScanAllDCs
        {
            get { return (bool)this[nameof(ScanAllDCs)]; }
            set { Set(nameof(ScanAllDCs), value); }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FastExamine
        {
            get { return (bool)this[nameof(FastExamine)]; }
            set { Set(nameof(FastExamine), value); }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool RequiredEula
        {
            get { return (bool)this[nameof(RequiredEula)]; }
            set { Set(nameof(RequiredEula), value); }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UsageStatistics
        {
            get { return (bool)this[nameof(UsageStatistics)]; }
            set { Set(nameof(UsageStatistics), value); }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LicenseFileName
        {
            get { return (string)this[nameof(LicenseFileName)]; }
            set { Set(nameof(LicenseFileName), value); }
        }

        [ApplicationScopedSetting, DefaultSettingValue("Info")]
        public VerbosityLevel LogVerbosity
        {
            get { return (VerbosityLevel)this[nameof(LogVerbosity)]; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string UpdateVersion
        {
            get { return (string)this[nameof(UpdateVersion)]; }
            set { Set(nameof(UpdateVersion), value); }
        }

        [ApplicationScopedSetting, DefaultSettingValue("http://localhost/ale/version.xml")]
        public string UpdateVersionUri
        {
            get { return (string)this[nameof(UpdateVersionUri)]; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SkipUnknownIPs
        {
            get { return (bool)this[nameof(SkipUnknownIPs)]; }
            set { Set(nameof(SkipUnknownIPs), value); }
        }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IsRemotely
        {
            get { return (bool)this[nameof(IsRemotely)]; }
        }

        private void Set(string name, object value)
        {
            this[name] = value;
            Save();
        }
    }
}
