/*
 * Converts objects of one data-contract type to and from JSON text or streams, using one
 * serializer per helper and, for both bytes and text, the encoding chosen at construction.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace Ellavan.Spa.Common
{
    public class DataContractHelper<T> where T : class
    {
        private readonly Encoding encoding;
        private readonly DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

        public DataContractHelper(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public T DeserializeFromJson(string serializedObject)
        {
            using (var stream = new MemoryStream(encoding.GetBytes(serializedObject)))
            {
                return DeserializeFromJson(stream);
            }
        }

        public T DeserializeFromJson(Stream stream)
        {
            // Max quotas lift the reader's size limits so large documents are not rejected; "as T"
            // turns a result of another type into null instead of throwing.
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(stream, encoding, 
                XmlDictionaryReaderQuotas.Max, 
                onClose: null))
            {
                return serializer.ReadObject(reader) as T;
            }
        }

        public string SerializeToJson(T obj)
        {
            using (var stream = new MemoryStream())
            {
                SerializeToJson(stream, obj);

                stream.Position = 0;
                // GetBuffer may return a backing array longer than what was written, so decoding
                // stops at Length.
                return encoding.GetString(stream.GetBuffer(), 0, (int)stream.Length);
            }
        }

        public void SerializeToJson(Stream stream, T obj)
        {
            // ownsStream false keeps the caller's stream open after the writer is disposed; Flush
            // pushes the buffered JSON into it first.
            using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, encoding, ownsStream: false))
            {
                serializer.WriteObject(writer, obj);
                writer.Flush();
            }
        }
    }
}
