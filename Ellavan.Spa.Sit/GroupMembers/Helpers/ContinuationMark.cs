using System;

namespace Ellavan.Spa.Sit.GroupMembers.Helpers
{
    /// <summary>
    /// The continuation mark of a member search: the index of the first member of the next page.
    /// </summary>
    public static class ContinuationMark
    {
        public static int ToIndex(byte[] mark)
        {
            return mark == null ? 0 : BitConverter.ToInt32(mark, 0);
        }

        public static byte[] FromIndex(int index)
        {
            return BitConverter.GetBytes(index);
        }
    }
}
