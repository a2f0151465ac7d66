namespace EllaVan.SQLReportViewer.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The subscription mail texts and the delivery error messages.
    /// </summary>
    public class Subscription
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EllaVan.SQLReportViewer.Resources.Subscription", typeof(Subscription).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        public static string UnableToLoadReport
        {
            get { return ResourceManager.GetString("UnableToLoadReport", Culture); }
        }

        public static string ErrorReportSending
        {
            get { return ResourceManager.GetString("ErrorReportSending", Culture); }
        }

        public static string LicenseExcedeedTemplate
        {
            get { return ResourceManager.GetString("LicenseExcedeedTemplate", Culture); }
        }

        public static string LicenseExcedeed
        {
            get { return ResourceManager.GetString("LicenseExcedeed", Culture); }
        }

        public static string MailHtmlTemplate
        {
            get { return ResourceManager.GetString("MailHtmlTemplate", Culture); }
        }

        public static string MailHtmlErrorHeader
        {
            get { return ResourceManager.GetString("MailHtmlErrorHeader", Culture); }
        }

        public static string STR_SUBSCRIPTION_MAIL_BODY_HEADER_ONE
        {
            get { return ResourceManager.GetString("STR_SUBSCRIPTION_MAIL_BODY_HEADER_ONE", Culture); }
        }

        public static string STR_SUBSCRIPTION_MAIL_BODY_HEADER_MTONE
        {
            get { return ResourceManager.GetString("STR_SUBSCRIPTION_MAIL_BODY_HEADER_MTONE", Culture); }
        }

        public static string MailHtmlCSS
        {
            get { return ResourceManager.GetString("MailHtmlCSS", Culture); }
        }

        public static string NotSupportedRenderingFormatError
        {
            get { return ResourceManager.GetString("NotSupportedRenderingFormatError", Culture); }
        }

        public static string MailHtmlAttachedReports
        {
            get { return ResourceManager.GetString("MailHtmlAttachedReports", Culture); }
        }
    }
}
