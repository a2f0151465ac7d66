/*
 * Reads and writes StateInTimeSession objects as XML through ConfigHelper, which gets its
 * XmlSerializer from a private provider. The static constructor builds one serializer, keyed by
 * the StateInTimeSession type, before either public method can run. The provider only looks
 * serializers up in that shared dictionary and offers no legacy serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SCMLib.ConfigVersion;
using SCMLib.ServerSessions.Version2;

namespace SCMLib.StateInTime
{
    public class StateInTimeSessionLoader
    {
        private static Type type;

        private static Dictionary<Type, XmlSerializer> type2Serializer;

        private static StateInTimeSessionLoader.SerializerProvider serializerProvider;

        static StateInTimeSessionLoader()
        {
            StateInTimeSessionLoader.serializerProvider = new StateInTimeSessionLoader.SerializerProvider();
            StateInTimeSessionLoader.type2Serializer = new Dictionary<Type, XmlSerializer>();
            StateInTimeSessionLoader.type = typeof(StateInTimeSession);
            // ServerSession is passed as an extra known type so that instances of it inside the
            // session graph can be serialized.
            XmlSerializer item = new XmlSerializer(StateInTimeSessionLoader.type, new Type[]
            {
                typeof(ServerSession)
            });
            StateInTimeSessionLoader.type2Serializer[StateInTimeSessionLoader.type] = item;
        }

        public static StateInTimeSession LoadFromStream(Stream stream)
        {
            return ConfigHelper.LoadFromStream<StateInTimeSession>(stream, StateInTimeSessionLoader.serializerProvider);
        }

        public static void SaveToStream(StateInTimeSession stateInTimeSession, Stream stream)
        {
            ConfigHelper.SaveToStream<StateInTimeSession>(stateInTimeSession, StateInTimeSessionLoader.serializerProvider, 0u, stream);
        }

        private sealed class SerializerProvider : IDataSerializerProvider
        {
            public XmlSerializer LegacySerializer
            {
                get
                {
                    return null;
                }
            }

            public XmlSerializer CurrentSerializer
            {
                get
                {
                    return StateInTimeSessionLoader.type2Serializer[StateInTimeSessionLoader.type];
                }
            }

            public XmlSerializer GetSerializerByType(Type dataType)
            {
                // The dictionary holds only the StateInTimeSession entry, so any other dataType
                // throws KeyNotFoundException.
                return StateInTimeSessionLoader.type2Serializer[dataType];
            }
        }
    }
}
