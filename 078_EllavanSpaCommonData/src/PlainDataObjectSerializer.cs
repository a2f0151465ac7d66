/*
 * Base for serializers of fixed-size value types: a subclass supplies the byte encoding, its fixed
 * length and the decoding, and this class writes or reads exactly that many raw bytes.
 */
using System;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
    public abstract class PlainDataObjectSerializer<T> : IObjectSerializer<T>
        where T: struct
    {
        protected abstract byte[] GetBytes(T value);
        protected abstract int GetBytesCount();
        protected abstract T GetValue(byte[] value);

        public void Serialize(Stream stream, Encoding encoding, T value)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            var array = this.GetBytes(value);
            stream.Write(array, 0, array.Length);
        }

        public T Deserialize(Stream stream, Encoding encoding)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            var bytesCount = this.GetBytesCount();
            var array = new byte[this.GetBytesCount()];
            // A read that returns fewer bytes than GetBytesCount, such as 5 of 8 at the end of a
            // stream, is rejected as invalid data.
            if (stream.Read(array, 0, array.Length) != bytesCount)
            {
                throw new InvalidDataException();
            }

            return this.GetValue(array);
        }
    }
}
