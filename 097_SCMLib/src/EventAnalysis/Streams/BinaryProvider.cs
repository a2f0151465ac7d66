using System.IO;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// Turns values into bytes and back for the packed tables; a subclass gives the two conversions
    /// and may write into a buffer or stream without the intermediate array.
    /// </summary>
    public abstract class BinaryProvider<T>
    {
        public abstract T FromByteArray(byte[] input, int offset, int count);

        public abstract byte[] ToByteArray(T value);

        public virtual int GetSize(T value)
        {
            byte[] data = ToByteArray(value);
            return data == null ? 0 : data.Length;
        }

        public virtual void ToByteArray(T value, byte[] buffer, int offset, int count)
        {
            byte[] data = ToByteArray(value);
            System.Array.Copy(data, 0, buffer, offset, System.Math.Min(count, data.Length));
        }

        /// <summary>
        /// Writes the value's bytes at the stream's position and returns how many were written.
        /// </summary>
        public virtual int ToByteArray(T value, MemoryStream stream)
        {
            byte[] data = ToByteArray(value);
            stream.Write(data, 0, data.Length);
            return data.Length;
        }
    }
}
