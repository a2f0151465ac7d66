/*
 * Holds the Accept-Language value used for rendering, which starts as an empty string.
 */
namespace EllaVan.SQLReportViewer
{
    public class RenderingSettings
    {
        private string _acceptLanguage = string.Empty;

        public RenderingSettings()
        {
        }

        public string AcceptLanguage
        {
            get
            {
                return this._acceptLanguage;
            }
            set
            {
                this._acceptLanguage = value;
            }
        }

        /// <summary>
        /// For "de-DE" this yields "AcceptLanguage=de-DE".
        /// </summary>
        public override string ToString()
        {
            return ("AcceptLanguage=" + this.AcceptLanguage);
        }
    }
}
