/*
 * Exposes selected strings from the TechnicalResources, Resources and Resources36 resource classes
 * as public static read-only properties. Each getter reads its resource on every access rather
 * than caching it.
 */
namespace FSCRLib
{
    public class ResourcesEx
    {
        public static string STR_XML_EXCLUDING_FILTER { get { return Properties.TechnicalResources.STR_XML_EXCLUDING_FILTER; } }
        public static string STR_XML_FILTER { get { return Properties.TechnicalResources.STR_XML_FILTER; } }
        public static string STR_XML_INCLUDING_FILTER { get { return Properties.TechnicalResources.STR_XML_INCLUDING_FILTER; } }
        public static string STR_ERROR_NO_SUITABLE_OBJ_IN_MO { get { return Properties.Resources.STR_ERROR_NO_SUITABLE_OBJ_IN_MO; } }

        public static string STR_ERR_DBIMPORT { get { return Properties.Resources36.STR_ERR_DBIMPORT; } }
        public static string STR_MAIL_SUBJ_ADMIN { get { return Properties.Resources.STR_MAIL_SUBJ_ADMIN; } }
        /// <summary>
        /// The property name differs from the resource it returns, STR_LORVERA_FSCR in Resources36.
        /// </summary>
        public static string STR_LORVERA_FSCR_NA65 { get { return Properties.Resources36.STR_LORVERA_FSCR; } }
        public static string FSCR { get { return Properties.TechnicalResources.FSCR; } }
        public static string DatabaseSettings { get { return Properties.TechnicalResources.DatabaseSettings; } }
        public static string STR_IS_ARCHIVE_CSV_FILE { get { return Properties.Resources.STR_IS_ARCHIVE_CSV_FILE; } }
        /// <summary>
        /// Returns the TechnicalResources entry ArchiveAttachments under an upper-case name.
        /// </summary>
        public static string ARCHIVE_ATTACHMENTS { get { return Properties.TechnicalResources.ArchiveAttachments; } }

        public static string ScomHelpIconText { get { return Properties.Resources.ScomHelpIconText; } }
        public static string SiemHelpIconText { get { return Properties.Resources.SiemHelpIconText; } }
    }
}
