namespace EllaVan.SQLReportViewer.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The report data check texts: the markers of an empty report and the fallback messages.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EllaVan.SQLReportViewer.Resources.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        public static string FALLBACK
        {
            get { return ResourceManager.GetString("FALLBACK", Culture); }
        }

        public static string REMOVED_EXTENSIONS_DETECTED
        {
            get { return ResourceManager.GetString("REMOVED_EXTENSIONS_DETECTED", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_2
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_2", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_3
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_3", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_4
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_4", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_5
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_5", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_6
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_6", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_7
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_7", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_8
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_8", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_9
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_9", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_10
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_10", Culture); }
        }

        public static string STR_EMPTY_REPORT_MASK_11
        {
            get { return ResourceManager.GetString("STR_EMPTY_REPORT_MASK_11", Culture); }
        }
    }
}
