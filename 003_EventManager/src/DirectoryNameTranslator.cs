/*
 * Converts directory object names between formats through DsCrackNames, optionally bound to a
 * domain through DsBind. Each instance owns one bind handle: it comes from the constructor or
 * SetHandle, or is created by DsBind, and is released by Unbind or Dispose. Each public conversion
 * passes one name to CrackName. CrackName calls CrackNames to run the native call and copy the
 * result items, then GetName to check the item's status. A failed status surfaces as
 * InvalidCastException, which the public method rewraps with the name.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

internal sealed class DirectoryNameTranslator : IDisposable
{
    [DllImport("ntdsapi.dll", EntryPoint = "DsCrackNames", CharSet = CharSet.Auto)]
    private static extern uint DsCrackNames(IntPtr handle, NameFlags flags, NameFormat formatOffered,
        NameFormat formatDesired, uint count, string[] names, out IntPtr result);

    [DllImport("ntdsapi.dll", EntryPoint = "DsFreeNameResult", CharSet = CharSet.Auto)]
    private static extern void DsFreeNameResult(IntPtr result);

    [DllImport("ntdsapi.dll", EntryPoint = "DsBind", CharSet = CharSet.Auto)]
    private static extern uint DsBind(string domainController, string domainName, out IntPtr handle);

    [DllImport("ntdsapi.dll", EntryPoint = "DsUnBind", CharSet = CharSet.Auto)]
    private static extern uint DsUnBind(ref IntPtr handle);

    /// <summary>
    /// IntPtr.Zero means unbound. Unbind relies on it to skip DsUnBind, and ToUniqueId switches to
    /// syntax-only conversion on it.
    /// </summary>
    private IntPtr handle = IntPtr.Zero;

    /// <summary>
    /// Adopts the given handle, and zero is allowed for an unbound translator. A nonzero handle is
    /// unbound by this instance on Dispose.
    /// </summary>
    public DirectoryNameTranslator(IntPtr handle)
    {
        this.handle = handle;
    }

    public DirectoryNameTranslator(string domain)
    {
        // DsBind is called with a null domain controller. A nonzero result throws Win32Exception
        // from CheckBindResult, so any instance built here holds a bound handle.
        CheckBindResult(DsBind(null, domain, out handle), domain);
    }

    public void SetHandle(IntPtr newHandle)
    {
        // The previous handle is unbound before it is replaced.
        Unbind();
        handle = newHandle;
    }

    public IntPtr GetHandle()
    {
        return handle;
    }

    public void Unbind()
    {
        if (IntPtr.Zero != handle)
        {
            DsUnBind(ref handle);
            // Resetting to zero makes repeated Unbind or Dispose calls do nothing.
            handle = IntPtr.Zero;
        }
    }

    public void Dispose()
    {
        Unbind();
        GC.SuppressFinalize(this);
    }

    public string ToUniqueId(string name)
    {
        try
        {
            // This is the only conversion that picks its flags from the handle: zero selects
            // SyntacticalOnly, and a bound handle uses None. The other conversions always pass
            // None.
            NameFlags flags = handle == IntPtr.Zero ? NameFlags.SyntacticalOnly : NameFlags.None;
            return CrackName(handle, name, flags, NameFormat.DistinguishedName, NameFormat.Canonical);
        }
        catch (InvalidCastException ex)
        {
            // The status text from GetName is rewrapped with the input name while keeping the
            // InvalidCastException type.
            throw new InvalidCastException(string.Format(Messages.GetMessage010(), name, ex.Message));
        }
    }

    public string ToDistinguishedName(string name)
    {
        try
        {
            return CrackName(handle, name, NameFlags.None, NameFormat.Canonical, NameFormat.DistinguishedName);
        }
        catch (InvalidCastException ex)
        {
            throw new InvalidCastException(string.Format(Messages.GetMessage009(), name, ex.Message));
        }
    }

    public string ToAccountName(string name)
    {
        try
        {
            return CrackName(handle, name, NameFlags.None, NameFormat.Canonical, NameFormat.AccountName);
        }
        catch (InvalidCastException ex)
        {
            throw new InvalidCastException(string.Format(Messages.GetMessage008(), name, ex.Message));
        }
    }

    private static NameResultItem[] CrackNames(IntPtr handle, NameFlags flags, NameFormat formatOffered,
        NameFormat formatDesired, string[] names)
    {
        IntPtr resultPtr = IntPtr.Zero;
        // A null names array is passed with a count of 0. A nonzero return code becomes a
        // Win32Exception carrying that code before any result is read.
        uint error = DsCrackNames(handle, flags, formatOffered, formatDesired,
            (uint)(names == null ? 0 : names.Length), names, out resultPtr);
        if (error != 0)
            throw new Win32Exception((int)error);

        NameResultItem[] items;
        try
        {
            DS_NAME_RESULT result = new DS_NAME_RESULT();
            // The result is read by hand. The item count is the first Int32, and the item array
            // pointer is read at the offset of the DS_NAME_RESULT field named by the string-table
            // entry.
            result.cItems = (uint)Marshal.ReadInt32(resultPtr);
            result.rItems = Marshal.ReadIntPtr(resultPtr,
                Marshal.OffsetOf(typeof(DS_NAME_RESULT), EncodedStringTable.GetString(-1020389982)).ToInt32());
            IntPtr itemPtr = result.rItems;
            items = new NameResultItem[(int)result.cItems];
            // Items lie back to back, so the pointer advances by the marshaled size of
            // NameResultItem at each step. PtrToStructure turns the native string pointers into
            // managed strings, which is why the buffer can be freed afterward.
            for (int i = 0; i < (int)result.cItems; i++)
            {
                items[i] = (NameResultItem)Marshal.PtrToStructure(itemPtr, typeof(NameResultItem));
                itemPtr = IntPtr.Add(itemPtr, Marshal.SizeOf(typeof(NameResultItem)));
            }
        }
        finally
        {
            // Runs even if reading an item throws, so the native result buffer is released on both
            // paths.
            DsFreeNameResult(resultPtr);
        }
        return items;
    }

    private static string CrackName(IntPtr handle, string name, NameFlags flags, NameFormat formatOffered,
        NameFormat formatDesired)
    {
        // A null or empty name returns an empty string without calling the native API.
        if (string.IsNullOrEmpty(name))
            return string.Empty;

        NameResultItem[] items = CrackNames(handle, flags, formatOffered, formatDesired, new string[] { name });
        // Only the first item is read because exactly one name is sent.
        return items != null ? GetName(items[0]) : string.Empty;
    }

    /// <summary>
    /// A nonzero status throws InvalidCastException with the status description. Otherwise the
    /// item's Domain field is returned, or an empty string when it is null.
    /// </summary>
    private static string GetName(NameResultItem item)
    {
        string result = string.Empty;
        if (item.Status != NameStatus.DS_NAME_NO_ERROR)
            throw new InvalidCastException(DescribeStatus(item.Status));
        if (item.Domain != null)
            result = item.Domain;
        return result;
    }

    private static void CheckBindResult(uint error, string domain)
    {
        if (error != 0)
        {
            // The message combines a fixed text, the domain (or a fallback when domain is null)
            // and the system text for the error code.
            string message = string.Format(EncodedStringTable.GetString(-1020389993), Messages.GetMessage006(),
                domain ?? EncodedStringTable.GetString(-1020390014), GetErrorText((int)error));
            throw new Win32Exception((int)error, message);
        }
    }

    private static string GetErrorText(int code)
    {
        // A Win32Exception built from a code supplies the system message for that code.
        return new Win32Exception(code).Message;
    }

    private static string DescribeStatus(NameStatus status)
    {
        // Formats the enum member name, so status 2 gives DS_NAME_ERROR_NOT_FOUND.
        if (status != NameStatus.DS_NAME_NO_ERROR)
            return string.Format(Messages.GetMessage011(), status.ToString());
        return string.Empty;
    }

    private enum NameStatus : int
    {
        DS_NAME_NO_ERROR = 0,
        DS_NAME_ERROR_RESOLVING = 1,
        DS_NAME_ERROR_NOT_FOUND = 2,
        DS_NAME_ERROR_NOT_UNIQUE = 3,
        DS_NAME_ERROR_NO_MAPPING = 4,
        DS_NAME_ERROR_DOMAIN_ONLY = 5,
        DS_NAME_ERROR_NO_SYNTACTICAL_MAPPING = 6,
        DS_NAME_ERROR_TRUST_REFERRAL = 7,
    }

    private enum NameFlags : int
    {
        None = 0,
        SyntacticalOnly = 1,
    }

    /// <summary>
    /// These values are passed straight to DsCrackNames as the offered and desired formats.
    /// </summary>
    private enum NameFormat : int
    {
        Unknown = 0,
        DistinguishedName = 1,
        AccountName = 2,
        Canonical = 7,
    }

    /// <summary>
    /// Field order follows the native result item, a status followed by two string pointers, as
    /// read by PtrToStructure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct NameResultItem
    {
        public NameStatus Status;
        public string Name;
        public string Domain;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct DS_NAME_RESULT
    {
        public uint cItems;
        public IntPtr rItems;
    }
}
