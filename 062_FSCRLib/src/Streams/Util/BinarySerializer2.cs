/*
 * Uses the same BinaryFormatter settings as BinarySerializer, but reading goes through an input
 * conveyer. The conveyer deserializes one object from the stream on each Read call and shares this
 * serializer's formatter.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace FSCRLib.Streams.Util
{
	public class BinarySerializer2<T> : IBinarySerializer2<T>
	{
		protected BinaryFormatter bf = new BinaryFormatter();

		public BinarySerializer2()
		{
		}

		public BinarySerializer2(bool includeVersionData)
		{
			if (!includeVersionData)
			{
				bf.AssemblyFormat = FormatterAssemblyStyle.Simple;
				bf.TypeFormat = FormatterTypeStyle.XsdString;
			}
		}

		public virtual byte[] ToByteArray(T obj)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				bf.Serialize(ms, obj);
				return ms.ToArray();
			}
		}

		public virtual IDisposableInputConveyer<T> GetInputConveyer( Stream stream )
		{
			// The returned conveyer owns the stream and disposes it along with itself.
			return new FormatterInputConveyer(this.bf, stream);
		}

		private sealed class FormatterInputConveyer : DisposableInputConveyer<T>
		{
			private BinaryFormatter bf;
			private Stream stream;

			internal FormatterInputConveyer(BinaryFormatter bf, Stream stream)
			{
				this.bf = bf;
				this.stream = stream;
			}

			public override T Read()
			{
				try
				{
					// Each call consumes the next serialized object. On SerializationException it
					// returns default(T), which for a reference type is null.
					return (T)this.bf.Deserialize( this.stream );
				}
				catch (SerializationException)
				{
					return default(T);
				}
			}

			protected override void Dispose(bool disposing)
			{
				// Disposes the stream handed in at construction, whatever the value of disposing.
				if (this.stream != null)
				{
					this.stream.Dispose();
				}
			}
		}
	}
}
