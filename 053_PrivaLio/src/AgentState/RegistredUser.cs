/*
 * Records one user known to the agent: name, session and SID are written as XML attributes, and
 * Granted and Attention as elements. The parameterless constructor leaves all three strings empty.
 */
using System.Xml.Serialization;

namespace PrivaLio.AgentState
{
    public class RegistredUser
    {
        [XmlAttribute]
        public string Name = string.Empty;
        [XmlAttribute]
        public string Session = string.Empty;
        [XmlAttribute]
        public string SID = string.Empty;
        public bool Granted;
        public bool Attention;

        public RegistredUser()
        {
        }

        public RegistredUser(string Name, string Session, string SID)
        {
            this.Name = Name;
            this.Session = Session;
            this.SID = SID;
        }
    }
}
