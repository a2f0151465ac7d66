using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>BIF_* flags of the shell's browse dialog.</summary>
    [Flags]
    public enum BrowseFlags : uint
    {
        ReturnOnlyFSDirs = 0x0001,
        DontGoBelowDomain = 0x0002,
        ReturnFSAncestors = 0x0008,
        EditBox = 0x0010,
        NewDialogStyle = 0x0040,
        BrowseForComputer = 0x1000,
        BrowseForPrinter = 0x2000,
        BrowseIncludeFiles = 0x4000
    }

    /// <summary>CSIDL_* roots the browse dialog starts from.</summary>
    public enum CsIdl
    {
        Desktop = 0x0000,
        Network = 0x0012,
        Drives = 0x0011
    }

    /// <summary>
    /// The shell's folder browse dialog (SHBrowseForFolder): the chosen item's path, or its display name
    /// where it has none (a computer).
    /// </summary>
    public class FolderBrowser
    {
        public BrowseFlags Flags { get; set; }

        public string Title { get; set; }

        public string DirectoryPath { get; private set; }

        public string DisplayName { get; private set; }

        public DialogResult ShowDialog(IWin32Window owner, CsIdl root)
        {
            IntPtr rootPidl;
            SHGetSpecialFolderLocation(owner == null ? IntPtr.Zero : owner.Handle, (int)root, out rootPidl);
            var displayName = new StringBuilder(260);
            var info = new BROWSEINFO
            {
                hwndOwner = owner == null ? IntPtr.Zero : owner.Handle,
                pidlRoot = rootPidl,
                pszDisplayName = displayName,
                lpszTitle = Title,
                ulFlags = (uint)Flags
            };
            IntPtr pidl = SHBrowseForFolder(ref info);
            if (rootPidl != IntPtr.Zero)
                Marshal.FreeCoTaskMem(rootPidl);
            if (pidl == IntPtr.Zero)
                return DialogResult.Cancel;
            var path = new StringBuilder(260);
            DirectoryPath = SHGetPathFromIDList(pidl, path) ? path.ToString() : string.Empty;
            DisplayName = displayName.ToString();
            Marshal.FreeCoTaskMem(pidl);
            return DialogResult.OK;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public StringBuilder pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public IntPtr lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO info);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr owner, int folder, out IntPtr pidl);
    }
}
