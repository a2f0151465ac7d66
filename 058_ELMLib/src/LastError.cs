/*
 * Holds the latest error for a named log on a server; XML serialization skips refresh.
 */
using System.Xml.Serialization;

namespace ELMLib
{
    public class LastError
    {
        public int err_code = -1;
        public long date_notif = 0;
        public string err_text;
        public string logname;
        public string server;
        [XmlIgnore]
        public bool refresh = false;
    }
}
