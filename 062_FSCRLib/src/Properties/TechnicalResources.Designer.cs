namespace FSCRLib.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class TechnicalResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager(v.mv(912332715), typeof(TechnicalResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AdminShare {
            get {
                return ResourceManager.GetString(v.mv(912332380), resourceCulture);
            }
        }
        
        public static string ArchiveAttachments {
            get {
                return ResourceManager.GetString(v.mv(912332367), resourceCulture);
            }
        }

        public static string CleanAutoBackupLogs {
            get {
                return ResourceManager.GetString(v.mv(912379070), resourceCulture);
            }
        }

        public static string COLON_SEPARATOR {
            get {
                return ResourceManager.GetString(v.mv(912332390), resourceCulture);
            }
        }
        
        public static string CompressionService {
            get {
                return ResourceManager.GetString(v.mv(912332316), resourceCulture);
            }
        }

        public static string DatabaseSettings {
            get {
                return ResourceManager.GetString(v.mv(912332343), resourceCulture);
            }
        }

        public static string File {
            get {
                return ResourceManager.GetString(v.mv(912384571), resourceCulture);
            }
        }

        public static string FileAuditProperty {
            get {
                return ResourceManager.GetString(v.mv(912332332), resourceCulture);
            }
        }

        public static string FileLocationProperty {
            get {
                return ResourceManager.GetString(v.mv(912332484), resourceCulture);
            }
        }

        public static string FileNameDateAtDate {
            get {
                return ResourceManager.GetString(v.mv(912332537), resourceCulture);
            }
        }

        public static string FileNameProperty {
            get {
                return ResourceManager.GetString(v.mv(912332432), resourceCulture);
            }
        }

        public static string FileOwnershipProperty {
            get {
                return ResourceManager.GetString(v.mv(912332425), resourceCulture);
            }
        }

        public static string FilePermissionsProperty {
            get {
                return ResourceManager.GetString(v.mv(912332461), resourceCulture);
            }
        }
        
        public static string FileServer {
            get {
                return ResourceManager.GetString(v.mv(912332099), resourceCulture);
            }
        }
        
        public static string FileServerAccessesCsv {
            get {
                return ResourceManager.GetString(v.mv(912332146), resourceCulture);
            }
        }
        
        public static string FileServerAccessesZip {
            get {
                return ResourceManager.GetString(v.mv(912332054), resourceCulture);
            }
        }
        
        public static string FileServerChangeReporterAgent {
            get {
                return ResourceManager.GetString(v.mv(912332042), resourceCulture);
            }
        }
        
        public static string FileServerChangesCsv {
            get {
                return ResourceManager.GetString(v.mv(912332246), resourceCulture);
            }
        }
        
        public static string FileServerChangesZip {
            get {
                return ResourceManager.GetString(v.mv(912332235), resourceCulture);
            }
        }

        public static string Folder {
            get {
                return ResourceManager.GetString(v.mv(912332268), resourceCulture);
            }
        }

        public static string FSCR {
            get {
                return ResourceManager.GetString(v.mv(912332179), resourceCulture);
            }
        }
        
        public static string FSCRExe {
            get {
                return ResourceManager.GetString(v.mv(912332164), resourceCulture);
            }
        }
        
        public static string HttpWwwEllavanComContactHtml {
            get {
                return ResourceManager.GetString(v.mv(912332170), resourceCulture);
            }
        }
        
        public static string HttpWwwEllavanComGo648297 {
            get {
                return ResourceManager.GetString(v.mv(912331863), resourceCulture);
            }
        }
        
        public static string IfvRegisrtryKey {
            get {
                return ResourceManager.GetString(v.mv(912331895), resourceCulture);
            }
        }

        public static string LongTaskSuffix {
            get {
                return ResourceManager.GetString(v.mv(912331885), resourceCulture);
            }
        }

        public static string EllavanFileServerChangeReporterAgent {
            get {
                return ResourceManager.GetString(v.mv(912331800), resourceCulture);
            }
        }

        public static string EllavanManagementConsole {
            get {
                return ResourceManager.GetString(v.mv(912331821), resourceCulture);
            }
        }

        public static string None {
            get {
                return ResourceManager.GetString(v.mv(912357847), resourceCulture);
            }
        }

        public static string NotApplicable {
            get {
                return ResourceManager.GetString(v.mv(912331970), resourceCulture);
            }
        }

        public static string OldTaskName {
            get {
                return ResourceManager.GetString(v.mv(912332030), resourceCulture);
            }
        }

        public static string PRODUCT_CODE {
            get {
                return ResourceManager.GetString(v.mv(912332008), resourceCulture);
            }
        }

        public static string Property_Description {
            get {
                return ResourceManager.GetString(v.mv(912331909), resourceCulture);
            }
        }

        public static string Property_ShareAbe {
            get {
                return ResourceManager.GetString(v.mv(912331966), resourceCulture);
            }
        }
        
        public static string Property_ShareBranchCache {
            get {
                return ResourceManager.GetString(v.mv(912333654), resourceCulture);
            }
        }
        
        public static string Property_ShareCaching {
            get {
                return ResourceManager.GetString(v.mv(912333686), resourceCulture);
            }
        }
        
        public static string Property_ShareContinuousAvailability {
            get {
                return ResourceManager.GetString(v.mv(912333674), resourceCulture);
            }
        }
        
        public static string Property_ShareEncryption {
            get {
                return ResourceManager.GetString(v.mv(912333631), resourceCulture);
            }
        }
        
        public static string ProviderEnumInt {
            get {
                return ResourceManager.GetString(v.mv(912333788), resourceCulture);
            }
        }
        
        public static string ProviderEnumStyle {
            get {
                return ResourceManager.GetString(v.mv(912333770), resourceCulture);
            }
        }
        
        public static string ProviderTaskName {
            get {
                return ResourceManager.GetString(v.mv(912333794), resourceCulture);
            }
        }
        
        public static string registryVendorPath {
            get {
                return ResourceManager.GetString(v.mv(912333723), resourceCulture);
            }
        }
        
        public static string ReportDlg_GenerateReport_CSV_document {
            get {
                return ResourceManager.GetString(v.mv(912333746), resourceCulture);
            }
        }
        
        public static string ReportDlg_GenerateReport_Html_document {
            get {
                return ResourceManager.GetString(v.mv(912333382), resourceCulture);
            }
        }
        
        public static string RootFolderAuditProperty {
            get {
                return ResourceManager.GetString(v.mv(912333333), resourceCulture);
            }
        }
        
        public static string RootFolderOwnershipProperty {
            get {
                return ResourceManager.GetString(v.mv(912333323), resourceCulture);
            }
        }
        
        public static string RootFolderPermissionsProperty {
            get {
                return ResourceManager.GetString(v.mv(912333525), resourceCulture);
            }
        }
        
        public static string Share {
            get {
                return ResourceManager.GetString(v.mv(912333553), resourceCulture);
            }
        }
        
        public static string SqlConnectionAppName {
            get {
                return ResourceManager.GetString(v.mv(912333541), resourceCulture);
            }
        }
        
        public static string STR_ADD_IN_DETAIL_CAPTION {
            get {
                return ResourceManager.GetString(v.mv(912333470), resourceCulture);
            }
        }
        
        public static string STR_ADD_IN_DETAIL_CAPTION_PLAIN {
            get {
                return ResourceManager.GetString(v.mv(912333502), resourceCulture);
            }
        }
        
        public static string STR_DEL_IN_DETAIL_CAPTION {
            get {
                return ResourceManager.GetString(v.mv(912333124), resourceCulture);
            }
        }
        
        public static string STR_DEL_IN_DETAIL_CAPTION_PLAIN {
            get {
                return ResourceManager.GetString(v.mv(912333156), resourceCulture);
            }
        }
        
        public static string STR_FOLDER_OR_FILE {
            get {
                return ResourceManager.GetString(v.mv(912333058), resourceCulture);
            }
        }
        
        public static string STR_HTML_TABLE_ERRORS {
            get {
                return ResourceManager.GetString(v.mv(912333093), resourceCulture);
            }
        }
        
        public static string STR_NO_DETAILS {
            get {
                return ResourceManager.GetString(v.mv(912333273), resourceCulture);
            }
        }

        public static string STR_LORVERA_FSAR {
            get {
                return ResourceManager.GetString(v.mv(912333300), resourceCulture);
            }
        }
        
        public static string STR_LORVERA_FSCR {
            get {
                return ResourceManager.GetString(v.mv(912332754), resourceCulture);
            }
        }
        
        public static string STR_PROCESS_EVENT_LOGS {
            get {
                return ResourceManager.GetString(v.mv(912333281), resourceCulture);
            }
        }
        
        public static string STR_REMOVE_FSCR_DUMPS {
            get {
                return ResourceManager.GetString(v.mv(912333188), resourceCulture);
            }
        }
        
        public static string STR_REPORT_FOOTER {
            get {
                return ResourceManager.GetString(v.mv(912333240), resourceCulture);
            }
        }
        
        public static string STR_REPORT_HEADER {
            get {
                return ResourceManager.GetString(v.mv(912332880), resourceCulture);
            }
        }
        
        public static string STR_REPORT_STYLES_FOOTER {
            get {
                return ResourceManager.GetString(v.mv(912332872), resourceCulture);
            }
        }
        
        public static string STR_REPORT_STYLES_HEADER {
            get {
                return ResourceManager.GetString(v.mv(912332905), resourceCulture);
            }
        }
        
        public static string STR_REPORT_STYLES_HEADER_2 {
            get {
                return ResourceManager.GetString(v.mv(912332814), resourceCulture);
            }
        }
        
        public static string STR_SAVE_PATH_FOLDER {
            get {
                return ResourceManager.GetString(v.mv(912332841), resourceCulture);
            }
        }
        
        public static string STR_XML_EXCLUDING_FILTER {
            get {
                return ResourceManager.GetString(v.mv(912332994), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER {
            get {
                return ResourceManager.GetString(v.mv(912333027), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_FAILURE_PRE_VISTA {
            get {
                return ResourceManager.GetString(v.mv(912332958), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_FAILURE_VISTA_PLUS {
            get {
                return ResourceManager.GetString(v.mv(912332967), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_SUCCESS_PRE_VISTA {
            get {
                return ResourceManager.GetString(v.mv(912334671), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_SUCCESS_VISTA_PLUS {
            get {
                return ResourceManager.GetString(v.mv(912334612), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_SUCCESS_VISTA_PLUS_WO_4907 {
            get {
                return ResourceManager.GetString(v.mv(912334652), resourceCulture);
            }
        }
        
        public static string STR_XML_INCLUDING_FILTER {
            get {
                return ResourceManager.GetString(v.mv(912334796), resourceCulture);
            }
        }

        public static string System {
            get {
                return ResourceManager.GetString(v.mv(912360044), resourceCulture);
            }
        }
        
        public static string TempEllavanFolder {
            get {
                return ResourceManager.GetString(v.mv(912334829), resourceCulture);
            }
        }

        public static string Unknown {
            get {
                return ResourceManager.GetString(v.mv(912334725), resourceCulture);
            }
        }
        
        public static string WarningsTxt {
            get {
                return ResourceManager.GetString(v.mv(912334731), resourceCulture);
            }
        }
    }
}
