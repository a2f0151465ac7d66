using System;

namespace PrivaLio
{
    /// <summary>
    /// Tells whether the operating system is 32-bit or 64-bit.
    /// </summary>
    public class OSBits
    {
        public enum Platform
        {
            X86,
            X64,
            Unknown
        }

        public Platform GetPlatform()
        {
            return Environment.Is64BitOperatingSystem ? Platform.X64 : Platform.X86;
        }
    }
}
