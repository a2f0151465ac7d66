using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using SCMLib.Streams.Util.Filters;

namespace SCMLib.Streams.Util
{
	/// <summary>
	/// Reads back one object per call, as a one-item or empty sequence.
	/// </summary>
	public class BinarySerializer<T> : IBinarySerializer<T>
	{
		protected BinaryFormatter bf = new BinaryFormatter();

		public BinarySerializer()
		{
		}

		public BinarySerializer(bool includeVersionData)
		{
			if (!includeVersionData)
			{
				bf.AssemblyFormat = FormatterAssemblyStyle.Simple;
				bf.TypeFormat = FormatterTypeStyle.XsdString;
			}
		}

		/// <summary>
		/// Each call serializes into a new buffer, so results share no state.
		/// </summary>
		public virtual byte[] ToByteArray(T obj)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				bf.Serialize(ms, obj);
				return ms.ToArray();
			}
		}

		public virtual IEnumerable<T> ReadFromStream(Stream stream)
		{
			try
			{
				return AlteringHelper.GetTrivialResult((T)bf.Deserialize(stream));
			}
			catch( SerializationException ) 
			{
				// A failed read, such as at end of stream, gives an empty result rather than
				// throwing.
				return AlteringHelper.GetEmptyResult<T>();
			}
		}
	}
}
