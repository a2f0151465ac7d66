namespace Ellavan.AuditCore.ReportServerTool.Properties {
    using System.Configuration;

    /// <summary>
    /// The web reference's setting: the ReportService2010 address the generated client starts with.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings GetDefault() {
            return defaultInstance;
        }

        [ApplicationScopedSetting()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("http://localhost/ReportServer/ReportService2010.asmx")]
        public string Ellavan_AuditCore_ReportServerTool_ReportService2010_ReportingService2010 {
            get {
                return ((string)(this["Ellavan_AuditCore_ReportServerTool_ReportService2010_ReportingService2010"]));
            }
        }
    }
}
