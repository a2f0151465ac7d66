/*
 * Replaces every percent sign in a name with the word percent, e.g. "50%" becomes "50percent".
 */
namespace EllaVan.SQLReportViewer
{
    internal class HtmlUtils
    {
        public static string ConvertToHtmlName(string initialName)
        {
            return initialName.Replace("%", "percent");
        }
    }
}
