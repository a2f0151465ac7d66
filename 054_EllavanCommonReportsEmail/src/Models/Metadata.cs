/*
 * Header data shared by ReportModel and LicenseExpiredModel: the collector name and site code, the
 * computer, a DisplayWorkstation switch, and the License. Properties without attributes are
 * written as child elements named after themselves.
 */
namespace Ellavan.Common.Reports.Email.Models
{
    public class Metadata
    {
        private string _collectorName;
        private string _collectorSiteCode;
        private bool _displayWorkstation;
        private string _computer;
        private License _license;
        public Metadata()
        {
            // The License is created here so its flags can be set without a null check. The setter
            // can still replace it, including with null.
            License = new License();
        }

        public string CollectorName
        {
            get { return _collectorName; }
            set { _collectorName = value; }
        }

        public string CollectorSiteCode
        {
            get { return _collectorSiteCode; }
            set { _collectorSiteCode = value; }
        }

        public bool DisplayWorkstation
        {
            get { return _displayWorkstation; }
            set { _displayWorkstation = value; }
        }

        public string Computer
        {
            get { return _computer; }
            set { _computer = value; }
        }

        public License License
        {
            get { return _license; }
            set { _license = value; }
        }
    }
}
