/*
 * Converts objects to and from base64 text that holds DataContract JSON, so typed operation
 * parameters can travel as a string. Each public method gets a DataContractJsonSerializer for the
 * type. On first use it builds one with an invariant-culture date format that has six fractional
 * digits and the zone offset. That serializer is cached in a static dictionary keyed by type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;

namespace SCMLib.Agent.Operations
{
    static class PayloadSerializer
    {
        public static readonly Dictionary<Type, DataContractJsonSerializer> serializersCache = 
            new Dictionary<Type, System.Runtime.Serialization.Json.DataContractJsonSerializer>();

        /// <summary>
        /// Serializes against the given Type rather than o's runtime type, so a derived object must
        /// be a known type of that contract.
        /// </summary>
        public static string ToBinaryJson(object o, Type t)
		{
            DataContractJsonSerializer serializer = GetJsonSerializer(t);

            return Serialize(o, serializer);
        }

        public static string ToBinaryJson<T>(T o)
		{
			DataContractJsonSerializer serializer = GetJsonSerializer(typeof(T));

            return Serialize(o, serializer);
        }

        public static T FromBinaryJson<T>(string s)
        {
			DataContractJsonSerializer serializer = GetJsonSerializer(typeof(T));

            return (T)Deserialize(s, serializer);
        }

        static string Serialize(object o, System.Runtime.Serialization.XmlObjectSerializer serializer)
		{
            using (var ms = new MemoryStream())
			{
				serializer.WriteObject(ms, o);
				// The JSON bytes are base64-encoded, so the returned string is not readable JSON
				// text.
				return Convert.ToBase64String(ms.ToArray());
            }
        }

        static object Deserialize(string s, System.Runtime.Serialization.XmlObjectSerializer serializer)
        {
            // Malformed base64 makes Convert.FromBase64String throw FormatException; inside
            // Operation.Perform that becomes a Failure status.
            using (var ms = new MemoryStream(Convert.FromBase64String(s)))
            {
                return serializer.ReadObject(ms);
            }
        }

        static DataContractJsonSerializer GetJsonSerializer(Type t) {
			DataContractJsonSerializer serializer;

			if (!serializersCache.TryGetValue(t, out serializer)) {
				serializer = new DataContractJsonSerializer(t, new DataContractJsonSerializerSettings() {
					DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat(@"yyyy-MM-ddTHH:mm:ss.ffffffK", CultureInfo.InvariantCulture)
				});

				serializersCache.Add(t, serializer);
			}

			return serializer;
		}
    }
}
