namespace PrivaLio.IISHelper
{
    public partial class IISHelper
    {
        /// <summary>
        /// A site of this machine's IIS.
        /// </summary>
        public IISHelper(int siteID) : this(siteID, "localhost")
        {
        }
    }
}
