namespace FSCRLib.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class TechnicalResources36 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager(v.mv(912334757), typeof(TechnicalResources36).Assembly);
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

        public static string FileServer {
            get {
                return ResourceManager.GetString(v.mv(912332099), resourceCulture);
            }
        }
        
        public static string FileServerChangeReporterAgent {
            get {
                return ResourceManager.GetString(v.mv(912332042), resourceCulture);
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
        
        public static string HorizonatalLine {
            get {
                return ResourceManager.GetString(v.mv(912334766), resourceCulture);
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

        public static string LocalPath {
            get {
                return ResourceManager.GetString(v.mv(912334404), resourceCulture);
            }
        }
        
        public static string LongTaskSuffix {
            get {
                return ResourceManager.GetString(v.mv(912331885), resourceCulture);
            }
        }
        
        public static string EllaVanFileServerChangeReporterAgent {
            get {
                return ResourceManager.GetString(v.mv(912334452), resourceCulture);
            }
        }
        
        public static string EllaVanManagementConsole {
            get {
                return ResourceManager.GetString(v.mv(912334361), resourceCulture);
            }
        }
        
        public static string OldTaskName {
            get {
                return ResourceManager.GetString(v.mv(912332030), resourceCulture);
            }
        }

        public static string Permissions {
            get {
                return ResourceManager.GetString(v.mv(912361809), resourceCulture);
            }
        }

        public static string PRODUCT_CODE {
            get {
                return ResourceManager.GetString(v.mv(912332008), resourceCulture);
            }
        }

        public static string Property_Attributes {
            get {
                return ResourceManager.GetString(v.mv(912334398), resourceCulture);
            }
        }

        public static string Property_DateAccessed {
            get {
                return ResourceManager.GetString(v.mv(912334544), resourceCulture);
            }
        }

        public static string Property_DateCreated {
            get {
                return ResourceManager.GetString(v.mv(912334580), resourceCulture);
            }
        }

        public static string Property_DateModified {
            get {
                return ResourceManager.GetString(v.mv(912334569), resourceCulture);
            }
        }

        public static string Property_DateWritten {
            get {
                return ResourceManager.GetString(v.mv(912334477), resourceCulture);
            }
        }

        public static string Property_Name {
            get {
                return ResourceManager.GetString(v.mv(912334502), resourceCulture);
            }
        }

        public static string Property_ObjectClass {
            get {
                return ResourceManager.GetString(v.mv(912334162), resourceCulture);
            }
        }
        
        public static string Property_RootFolderPermissions {
            get {
                return ResourceManager.GetString(v.mv(912334199), resourceCulture);
            }
        }
        
        public static string Property_SharePermissions {
            get {
                return ResourceManager.GetString(v.mv(912334098), resourceCulture);
            }
        }
        
        public static string Property_Size {
            get {
                return ResourceManager.GetString(v.mv(912334130), resourceCulture);
            }
        }
        
        public static string Property_UserLimit {
            get {
                return ResourceManager.GetString(v.mv(912334126), resourceCulture);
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

        public static string Share {
            get {
                return ResourceManager.GetString(v.mv(912333553), resourceCulture);
            }
        }
        
        public static string STR_FOLDER_OR_FILE {
            get {
                return ResourceManager.GetString(v.mv(912333058), resourceCulture);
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
        
        public static string STR_XML_FILTER_ACCESS {
            get {
                return ResourceManager.GetString(v.mv(912334273), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_ACCESS_CELERRA {
            get {
                return ResourceManager.GetString(v.mv(912334309), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_ACCESS_FAILED {
            get {
                return ResourceManager.GetString(v.mv(912334209), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_ACCESS_FAILED_CELERRA {
            get {
                return ResourceManager.GetString(v.mv(912334242), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_CHANGES {
            get {
                return ResourceManager.GetString(v.mv(912333943), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_CHANGES_CELERRA {
            get {
                return ResourceManager.GetString(v.mv(912333930), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_CHANGES_FAILTURE {
            get {
                return ResourceManager.GetString(v.mv(912333873), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_CHANGES_FAILTURE_CELERRA {
            get {
                return ResourceManager.GetString(v.mv(912334047), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_FAILURE {
            get {
                return ResourceManager.GetString(v.mv(912334061), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_FOR_ALL {
            get {
                return ResourceManager.GetString(v.mv(912333952), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_FOR_NETAPP {
            get {
                return ResourceManager.GetString(v.mv(912333991), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_PROCESS {
            get {
                return ResourceManager.GetString(v.mv(912327495), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_PROCESS_CELERRA {
            get {
                return ResourceManager.GetString(v.mv(912327546), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_PROCESS_NETAPP {
            get {
                return ResourceManager.GetString(v.mv(912327425), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_SUCCESS {
            get {
                return ResourceManager.GetString(v.mv(912327469), resourceCulture);
            }
        }
        
        public static string STR_XML_FILTER_USER {
            get {
                return ResourceManager.GetString(v.mv(912327616), resourceCulture);
            }
        }
        
        public static string STR_XML_INCLUDING_FILTER {
            get {
                return ResourceManager.GetString(v.mv(912334796), resourceCulture);
            }
        }
        
        public static string TempEllaVanFolder {
            get {
                return ResourceManager.GetString(v.mv(912327674), resourceCulture);
            }
        }
        
        public static string WarningsTxt {
            get {
                return ResourceManager.GetString(v.mv(912334731), resourceCulture);
            }
        }
    }
}
