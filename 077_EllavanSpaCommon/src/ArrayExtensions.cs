/*
 * Copies a run of elements from a value-type array into a new array, turning element positions
 * into byte offsets by the element type's marshaled size.
 */
using System;
using System.Runtime.InteropServices;


namespace Ellavan.Spa.Common
{
    public static class ArrayExtensions
    {
        public static T[] Slice<T>(this T[] array, int start, int count) where T : struct
        {
            if (start >= array.Length)
                throw new InvalidOperationException($"Start index '{start}' is outside of array length '{array.Length}'");

            if (start + count > array.Length)
                throw new InvalidOperationException($"Start index '{start}' and desired count '{count}' is outside of array length '{array.Length}'");

            int sizeOf = SizeOf<T>();
            T[] sliced = new T[count];

            // For an int array (4 bytes each), start 2 and count 3 copy bytes 8 through 19.
            Buffer.BlockCopy(array, start * sizeOf, sliced, 0, count * sizeOf);

            return sliced;
        }


        public static int SizeOf<T>() where T : struct
        {
            return Marshal.SizeOf(default(T));
        }
    }
}
