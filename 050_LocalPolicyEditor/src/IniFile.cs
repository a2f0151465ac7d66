/*
 * A thin wrapper over the Win32 profile-string functions exposed through NativeMethods. ReadString
 * first confirms that the section and the key exist, so each read makes three native calls. Every
 * read uses a 4096-byte unmanaged buffer that is freed in a finally block.
 */
namespace LocalPolicyEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    public class IniFile
    {
        private string _fullFileName;

        public IniFile(string fullFileName)
        {
            this._fullFileName = fullFileName;
        }


        /// <summary>
        /// With a null section and key, the API returns all section names as NUL-separated strings.
        /// Splitting on '\0' leaves an empty trailing entry, which does not affect Contains.
        /// </summary>
        private ICollection<string> ReadSectionNames()
        {
            int size = 4096;

            IntPtr ptr = IntPtr.Zero;
            int charsReturned = 0;
            try
            {
                ptr = Marshal.AllocHGlobal(size);
                charsReturned = NativeMethods.GetPrivateProfileString(null, null, null, ptr, size, this._fullFileName);
                // Zero characters with last error 0, such as an empty file, does not throw. The
                // result becomes {""}, and ReadString then throws MissingIniSectionException.
                if (charsReturned == 0)
                {
                    this.ThrowReadExceptions();
                }
                return Marshal.PtrToStringAuto(ptr, charsReturned).Split(new char[1]);
            }
            finally
            {
                if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Same as ReadSectionNames, but the non-null section makes the API return the key names
        /// within that section.
        /// </summary>
        private ICollection<string> ReadKeyNames(string sectionName)
        {
            int size = 4096;

            IntPtr ptr = IntPtr.Zero;
            int charsReturned = 0;
            try
            {
                ptr = Marshal.AllocHGlobal(size);
                charsReturned = NativeMethods.GetPrivateProfileString(sectionName,
                    null, null, ptr, size, this._fullFileName);
                if (charsReturned == 0)
                {
                    this.ThrowReadExceptions();
                }
                return Marshal.PtrToStringAuto(ptr, charsReturned).Split(new char[1]);
            }
            finally
            {
                if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Error 2 maps to IniFileNotFoundException, any other nonzero code to Win32Exception, and
        /// zero returns without throwing.
        /// </summary>
        private void ThrowReadExceptions()
        {
            int lastError = Marshal.GetLastWin32Error();

            // ERROR_SUCCESS
            if (lastError != 0)
            {
                // ERROR_FILE_NOT_FOUND
                if (lastError == 2)
                {
                    throw new IniFileNotFoundException(this._fullFileName);
                }
                else
                {
                    throw new Win32Exception(lastError);
                }
            }
        }

        public string ReadString(string sectionName, string key)
        {
            if (!this.ReadSectionNames().Contains(sectionName))
            {
                throw new MissingIniSectionException(sectionName);
            }

            if (!this.ReadKeyNames(sectionName).Contains(key))
            {
                throw new MissingIniKeyException(key);
            }

            int size = 4096;

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(size);

                // A key with an empty value returns 0 characters. If the last error is 0, the
                // method goes on and returns an empty string.
                if (0 == NativeMethods.GetPrivateProfileString(sectionName, key,
                    null, ptr, size, this._fullFileName))
                {
                    this.ThrowReadExceptions();
                }

                // Reads up to the first NUL in the buffer.
                return Marshal.PtrToStringAuto(ptr);
            }
            finally
            {
                if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// WritePrivateProfileString creates the file, section or key when absent, but not the
        /// containing directory.
        /// </summary>
        public void WriteString(string sectionName, string key, string val)
        {
            if (!NativeMethods.WritePrivateProfileString(sectionName, key,
                val, this._fullFileName))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
