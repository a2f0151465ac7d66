/*
 * Holds the three strings of one omit entry: application, user and workstation. Each starts as an
 * empty string rather than null, and ToString joins them with labels for display.
 */
namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class OmitValue : IOmitValue
    {
        private string _apl = string.Empty;
        private string _usr = string.Empty;
        private string _wks = string.Empty;

        public OmitValue()
        {

        }

        public string Application
        {
            get
            {
                return _apl;
            }
            set { _apl = value; }
        }

        public string Who
        {
            get
            {
                return _usr;
            }
            set { _usr = value; }
        }

        public string Workstation
        {
            get
            {
                return _wks;
            }
            set { _wks = value; }
        }

        public override string ToString()
        {
            return "Applicaton: " + Application + "  Who: " + Who + "  Workstation: " + Workstation;
        }
    }
}
