/*
 * Exposes a fixed CSS style sheet as a string, rebuilt on each read.
 */
using System.Text;

namespace EllaVan.SQLReportViewer
{
    class Styles
    {
        public static string CSS
        {
            get
            {
                // The table-row, tHeader and tBorder classes are the ones the subscription summary
                // markup puts on its table and cells; the mso- properties are Microsoft Office
                // specific, and other renderers ignore them as unknown properties.
                StringBuilder CSSStyle = new StringBuilder(@"body{background-color:#F0F0F0;font-family:Segoe UI,Arial,""Courier New"",serif;font-size:13px;}.tLogo{font-size:inherit;font-style:italic;text-decoration:none;background-color:inherit;}.tLogoOptimize{font-size:18px;font-style:italic;text-decoration:none;background-color:inherit;color:#39595F;}.tLogoEllavan{font-size:18px;font-style:italic;text-decoration:none;background-color:inherit;color:#F36E21;}.tLogoSpan{font-size:inherit;font-style:italic;background-color:inherit;}.tHeader{font-size:16px;background-color:#F0F0F0;}.tBorder{mso-cell-special:placeholder;border:none;mso-text-raise:5px;}.table-row{background-color:#F0F0F0;mso-cellspacing:0;mso-padding-alt:0;padding:0;}");

                return CSSStyle.ToString();
            }
        }
    }
}
