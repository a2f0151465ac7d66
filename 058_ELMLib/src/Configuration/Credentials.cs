/*
 * Login and password pair whose fields both start as empty strings. XmlIgnore keeps Password out
 * of XmlSerializer output, so a round-tripped instance comes back with an empty password.
 */
using System.Xml.Serialization;

namespace ELMLib.Configuration
{
    public class Credentials
    {
        private string _login = string.Empty;
        private string _password = string.Empty;
        
        public Credentials()
        {
        }

        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        [XmlIgnore]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }
}
