/*
 * Holds the code and message of one error entry from a response, each left null when the entry
 * lacks that element.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    public class IsiError
    {
        private string m_c;

        private string m_m;

        public string Code
        {
            get
            {
                var e = this;

                return e.m_c;
            }
            set
            {
                m_c = value;
            }
        }

        public string Message
        {
            get
            {
                var d = this;

                return d.m_m;
            }
            set
            {
                m_m = value;
            }
        }
    }
}
