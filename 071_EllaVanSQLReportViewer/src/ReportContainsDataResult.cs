/*
 * Carries a rendered output's bytes, format name, file extension and contains-data flag from one
 * method to another. The four values are set independently and none is validated.
 */
namespace EllaVan.SQLReportViewer
{
    public class ReportContainsDataResult
    {
        private byte[] mContent;
        private string mRenderingFormat;
        private string mFileNameExtension;
        private bool mContainsData;

        /// <summary>
        /// The getter returns the stored array itself, not a copy, so a change made through it
        /// reaches every holder of this result.
        /// </summary>
        public byte[] Content
        {
            get
            {
                return this.mContent;
            }
            set
            {
                this.mContent = value;
            }
        }

        public string RenderingFormat
        {
            get
            {
                return this.mRenderingFormat;
            }
            set
            {
                this.mRenderingFormat = value;
            }
        }

        public string FileNameExtension
        {
            get
            {
                return this.mFileNameExtension;
            }
            set
            {
                this.mFileNameExtension = value;
            }
        }

        public bool ContainsData
        {
            get
            {
                return this.mContainsData;
            }
            set
            {
                this.mContainsData = value;
            }
        }
    }
}
