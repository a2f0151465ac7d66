/*
 * Formats a Reporting Services extension's type, name and visibility as CRLF-terminated lines.
 */
namespace EllaVan.SQLReportViewer
{
    using EllaVan.SQLReportViewer.ReportingService;

    public static class RenderingExtensionServices
    {
        /// <summary>
        /// Instance methods win over extension methods, so ext.ToString() still calls the object's
        /// own ToString; this runs only when called as RenderingExtensionServices.ToString(ext).
        /// </summary>
        public static string ToString(this EllaVan.SQLReportViewer.ReportingService.Extension ext)
        {
            return (string.Format("Extension type: {0}\r\n", ext.ExtensionType, ext.LocalizedName) + string.Format("Name: {0}\r\nVisible: {1}\r\n", ext.Name, ext.Visible));
        }
    }
}
