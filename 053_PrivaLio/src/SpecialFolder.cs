using System;
using System.Runtime.InteropServices;

namespace PrivaLio
{
	public static class SpecialFolder
	{
        public enum CSIDL_: uint
        {
            COMMON_STARTMENU = 0x0016, // All Users\Start Menu
            COMMON_PROGRAMS = 0X0017, // All Users\Start Menu\Programs
            COMMON_DESKTOPDIRECTORY = 0x0019, // All Users\Desktop
            PROGRAM_FILES = 0x0026,
            FLAG_CREATE = 0x8000, // force folder creation in SHGetFolderPath
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        internal static extern void SHGetFolderPathW(IntPtr hWnd, int csidl, IntPtr hToken, uint dwFlags, IntPtr pszPath);

        internal static string GetFolderPathFromShell(int csidl)
        {
            IntPtr bstrPath = Marshal.StringToBSTR(new string(' ', 260));
            SHGetFolderPathW(IntPtr.Zero, csidl, IntPtr.Zero, 0x0000, bstrPath);
            string strPath = Marshal.PtrToStringBSTR(bstrPath);
            int i = strPath.IndexOf('\0');
            int iEnd = i;
            strPath = strPath.Substring(0, iEnd);
            Marshal.FreeBSTR(bstrPath);

            return strPath;
        }

        public static string GetSpecialFolderPath(CSIDL_ csidl)
		{
			return GetFolderPathFromShell((int)csidl | (int)(CSIDL_.FLAG_CREATE ));
		}
	}
}
