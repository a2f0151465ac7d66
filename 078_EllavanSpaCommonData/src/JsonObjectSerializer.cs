using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Сериализатор объектов данных в формате JSON.
	/// </summary>
	/// <typeparam name="T">Тип объекта данных.</typeparam>
	public class JsonObjectSerializer<T> : IObjectSerializer<T> where T : class
	{
		/// <summary>
		/// Uses a serializer for T with default settings.
		/// </summary>
		public JsonObjectSerializer()
			: this(new DataContractJsonSerializer(typeof(T)))
		{
		}

		/// <summary>
		/// Создает экземпляр <see cref="JsonObjectSerializer{T}"/>.
		/// </summary>
		/// <param name="serializer">Сериализатор.</param>
		public JsonObjectSerializer(DataContractJsonSerializer serializer)
		{
			_serializer = serializer;
		}

		#region ' IObjectSerializer interface '

		/// <inheritdoc/>
		public void Serialize(Stream stream, Encoding encoding, T value)
		{
			// The writer is disposed, but the false argument leaves the caller's stream open so
			// more data can follow the header.
			using (XmlDictionaryWriter writtenStream = JsonReaderWriterFactory.CreateJsonWriter(stream, encoding, false))
			{
				_serializer.WriteObject(writtenStream, value);
				writtenStream.Flush();
			}
		}

		/// <inheritdoc/>
		public T Deserialize(Stream stream, Encoding encoding)
		{
			// Max quotas remove size limits, so a large header is read in full.
			XmlDictionaryReader readStream = JsonReaderWriterFactory.CreateJsonReader(stream, encoding, XmlDictionaryReaderQuotas.Max, null);
			// A root object of another type gives null instead of an exception; the reader is not
			// disposed, so the stream stays open.
			return _serializer.ReadObject(readStream) as T;
		}
		#endregion

		#region ' implementation '

		private readonly DataContractJsonSerializer _serializer;
		#endregion
	}
}
