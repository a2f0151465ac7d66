using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.ConfigVersion;

namespace SCMLib.NMC
{
    /// <summary>
    /// Loads and saves the plan's session files (NmcSessions.Version2.NmcSession, the only version kept).
    /// </summary>
    public class NmcSessionLoader : ConfigLoader<NmcSessions.Version2.NmcSession>
    {
        private sealed class SerializerProvider : ConfigSerializerProvider
        {
            public SerializerProvider()
            {
                serializers = new Dictionary<System.Type, XmlSerializer>();
                currentType = typeof(NmcSessions.Version2.NmcSession);
                serializers[currentType] = new XmlSerializer(currentType);
                legacyType = currentType;
            }
        }

        private NmcSessionLoader()
            : base(2, new SerializerProvider())
        {
        }

        private static readonly NmcSessionLoader instance = new NmcSessionLoader();

        public static new void SaveToFile(NmcSessions.Version2.NmcSession session, string path)
        {
            ((ConfigLoader<NmcSessions.Version2.NmcSession>)instance).SaveToFile(session, path);
        }

        public static new NmcSessions.Version2.NmcSession LoadFromFileAndUpdate(string path)
        {
            return ((ConfigLoader<NmcSessions.Version2.NmcSession>)instance).LoadFromFileAndUpdate(path);
        }
    }
}
