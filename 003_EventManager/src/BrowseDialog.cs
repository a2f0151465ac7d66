/*
 * Wraps the native directory container browse dialog. Browse fills in the size and output buffers
 * of a BrowseDialogArgs, calls DsBrowseForContainerW and maps its integer return to a
 * BrowseResult. Callers set the other fields first and read SelectedPath back afterward.
 */
using System;
using System.Runtime.InteropServices;

#region Wrappers

internal sealed class BrowseDialog
{
    public enum BrowseResult
    {
        Error = -1,
        Ok = 1,
        Cancel = 2,
    }

    /// <summary>
    /// Dynamically marshal unmanaged memory buffers to a structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BrowseDialogArgs
    {
        public int StructSize; // Specifies the size of the structure
        public IntPtr OwnerHandle; // The dialog box's owner
        public string Caption; // The dialog box caption
        public string InitialPath;
        public string RootPath; // The root of the sub-tree to be displayed
        public string SelectedPath;
        public int SelectedPathLength; // Size of the SelectedPath buffer in characters
        public int Flags; // Option flags
        public IntPtr HookFunction;
        public IntPtr HookData;
        public int ObjectTypes;
        public string FilterObjectClass;
        public string FilterAttribute;
        public string ResultClassName;
        public int ResultClassNameLength; // Size of the ResultClassName buffer in characters
    }

    /// <summary>
    /// Every outgoing buffer is padded to this many characters, giving the native call room to
    /// write a path or class name.
    /// </summary>
    private const int BufferLength = 256;

    [DllImport("dsuiext.dll", EntryPoint = "DsBrowseForContainerW", CharSet = CharSet.Unicode)]
    private static extern int DsBrowseForContainer(ref BrowseDialogArgs args);

    public static BrowseResult Browse(ref BrowseDialogArgs args)
    {
        // StructSize and both length fields are filled here, so callers need not set them. Each
        // length is taken from its padded string, so it always matches the buffer passed.
        args.StructSize = Marshal.SizeOf(args);
        args.SelectedPath = PadBuffer(args.SelectedPath, BufferLength);
        args.SelectedPathLength = args.SelectedPath.Length;
        args.ResultClassName = PadBuffer(null, BufferLength);
        args.ResultClassNameLength = args.ResultClassName.Length;
        int code = DsBrowseForContainer(ref args);
        return ToResult(code);
    }

    /// <summary>
    /// Returns a string of at least length characters. Null or empty gives length NUL characters. A
    /// shorter value is copied to the front and NUL-padded, so "abc" with 256 becomes abc plus 253
    /// NULs. A value that is already length or longer is returned unchanged, so SelectedPathLength
    /// can exceed 256.
    /// </summary>
    private static string PadBuffer(string value, int length)
    {
        string result = value;
        if (string.IsNullOrEmpty(value))
        {
            result = new string(new char[length]);
        }
        else if (value.Length < length)
        {
            char[] buffer = new char[length];
            value.CopyTo(0, buffer, 0, value.Length);
            result = new string(buffer);
        }
        return result;
    }

    private static BrowseResult ToResult(int code)
    {
        // Only -1, 1 and 2 map to a result; any other return code throws ArgumentException.
        switch (code)
        {
            case -1:
                return BrowseResult.Error;
            case 1:
                return BrowseResult.Ok;
            case 2:
                return BrowseResult.Cancel;
            default:
                throw new ArgumentException(EncodedStringTable.GetString(-1020389909));
        }
    }
}

#endregion
