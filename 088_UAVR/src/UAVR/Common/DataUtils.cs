namespace UAVR.Common
{
    public static class DataUtils
    {
        /// <summary>
        /// True when both arrays hold the same bytes in the same order.
        /// </summary>
        public static bool ByteArrayEqual(byte[] left, byte[] right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }

            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
