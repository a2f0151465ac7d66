/*
 * SettingsStore is a minimal ISettings for the executor. Only ExaminingDaysRange and FastExamine
 * hold values, LogVerbosity returns a fixed value, IsRemotely is always false, and every other
 * member throws NotSupportedException. The Settings class below is the generated
 * application-settings wrapper, which exposes a single synchronized default instance.
 */
using System;
using System.ComponentModel;
using Ellavan.ALE.Infrastructure.API.Application;


internal sealed class SettingsStore : ISettings, INotifyPropertyChanged
{
    #region ISettings
    #region INotifyPropertyChanged
    /// <summary>
    /// The empty add and remove discard subscribers, so no PropertyChanged notification is ever
    /// raised, even when ExaminingDaysRange or FastExamine change.
    /// </summary>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add { }
        remove { }
    }
    #endregion

    /// <summary>
    /// Plain backing field with no range check; it reads 0 until something sets it.
    /// </summary>
    public ushort ExaminingDaysRange { get { return m_ExaminingDaysRange; } set { m_ExaminingDaysRange = value; } }
    private ushort m_ExaminingDaysRange;

    public bool ScanAllDCs { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

    public bool RequiredEula { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

    public string LicenseFileName { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

    /// <summary>
    /// Has a getter only and returns the same cast value whatever is configured elsewhere.
    /// </summary>
    public Ellavan.ALE.Infrastructure.API.Logging.VerbosityLevel LogVerbosity { get { return (Ellavan.ALE.Infrastructure.API.Logging.VerbosityLevel)5; } }

    public string UpdateVersion { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

    public string UpdateVersionUri { get { throw new NotSupportedException(); } }

    /// <summary>
    /// Defaults to false until something sets it.
    /// </summary>
    public bool FastExamine { get { return m_FastExamine; } set { m_FastExamine = value; } }
    private bool m_FastExamine;

    public bool UsageStatistics { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

    public bool SkipUnknownIPs { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

    /// <summary>
    /// Has no setter and is fixed to false.
    /// </summary>
    public bool IsRemotely { get { return false; } }
    #endregion
}
namespace Ellavan.ALE.Executor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// ApplicationSettingsBase.Synchronized wraps the instance so that property access is
        /// synchronized across threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
