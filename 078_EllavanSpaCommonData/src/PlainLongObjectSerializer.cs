/*
 * Serializes a long as 8 bytes in little-endian order on any platform, reversing the bytes on
 * big-endian machines in both directions.
 */
using System;

namespace Ellavan.Spa.Common.Data
{
    public class PlainLongObjectSerializer : PlainDataObjectSerializer<long>
    {
        protected override byte[] GetBytes(long value)
        {
            var result = BitConverter.GetBytes(value);

            if (!BitConverter.IsLittleEndian)
            {
                // Puts the least significant byte first, so 1 is written as 01 followed by seven
                // zero bytes.
                Array.Reverse(result);
            }

            return result;
        }

        protected override int GetBytesCount()
        {
            return 8;
        }

        protected override long GetValue(byte[] value)
        {
            if (!BitConverter.IsLittleEndian)
            {
                // Reverses the buffer in place; Deserialize passes in a fresh array, so nothing
                // else sees the change.
                Array.Reverse(value);
            }

            return BitConverter.ToInt64(value, 0);
        }
    }
}
