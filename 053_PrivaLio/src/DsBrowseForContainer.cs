using System;
using System.Runtime.InteropServices;

namespace PrivaLio
{
    /// <summary>
    /// The Active Directory container browser of dsuiext.dll (DsBrowseForContainer).
    /// </summary>
    public static class DsBrowseForContainer
    {
        private const int MaxPath = 2048;

        /// <summary>
        /// What the browser shows and starts from; after ShowDialog, objectClass holds the class of
        /// the picked object.
        /// </summary>
        public struct DSBrowseInfo
        {
            public IntPtr dlgOwner;
            public string caption;
            public string title;
            public IntPtr rootPath;
            public int flags;
            public string objectClass;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DSBROWSEINFOW
        {
            public int cbStruct;
            public IntPtr hwndOwner;
            public string pszCaption;
            public string pszTitle;
            public IntPtr pszRoot;
            public IntPtr pszPath;
            public int cchPath;
            public int dwFlags;
            public IntPtr pfnCallback;
            public IntPtr lParam;
            public int dwReturnFormat;
            public IntPtr pUserName;
            public IntPtr pPassword;
            public IntPtr pszObjectClass;
            public int cchObjectClass;
        }

        [DllImport("dsuiext.dll", CharSet = CharSet.Unicode)]
        private static extern int DsBrowseForContainerW(ref DSBROWSEINFOW info);

        /// <summary>
        /// Shows the browser: 1 when an object was picked (its ADsPath in path), -1 on an error, any
        /// other value when cancelled.
        /// </summary>
        public static int ShowDialog(ref DSBrowseInfo info, out string path)
        {
            DSBROWSEINFOW native = new DSBROWSEINFOW();
            native.cbStruct = Marshal.SizeOf(typeof(DSBROWSEINFOW));
            native.hwndOwner = info.dlgOwner;
            native.pszCaption = info.caption;
            native.pszTitle = info.title;
            native.pszRoot = info.rootPath;
            native.dwFlags = info.flags;
            native.cchPath = MaxPath;
            native.cchObjectClass = MaxPath;
            native.pszPath = Marshal.AllocHGlobal(MaxPath * 2);
            native.pszObjectClass = Marshal.AllocHGlobal(MaxPath * 2);
            try
            {
                Marshal.WriteInt16(native.pszPath, 0);
                Marshal.WriteInt16(native.pszObjectClass, 0);
                int result = DsBrowseForContainerW(ref native);
                path = Marshal.PtrToStringUni(native.pszPath);
                info.objectClass = Marshal.PtrToStringUni(native.pszObjectClass);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(native.pszPath);
                Marshal.FreeHGlobal(native.pszObjectClass);
            }
        }
    }
}
