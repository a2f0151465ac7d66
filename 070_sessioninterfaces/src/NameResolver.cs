using System;
using System.Runtime.InteropServices;

/// <summary>
///     Provides various interop native method calls to NTDSAPI functions.
/// </summary>
internal sealed partial class NameResolver : IDisposable
{
    #region Interop
    //
    // DsCrackNames(...)
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms675933(v=vs.85).aspx
    //
    [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
    private static extern uint DsCrackNames(
        IntPtr hDS,
        NameFlags flags,
        NameFormat2 formatOffered,
        NameFormat2 formatDesired,
        uint cNames,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPTStr, SizeParamIndex = 4)]
        string[] rpNames,
        out IntPtr ppResult);

    //
    // DsFreeNameResult(...)
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms676350(v=vs.85).aspx
    //
    [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
    private static extern void DsFreeNameResult(IntPtr pResult);

    //
    // DsBind(...)
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms675926(v=vs.85).aspx
    //
    [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
    private static extern uint DsBind(string p1, string p2, out IntPtr phDS);

    //
    // DsUnBind(...)
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms674738(v=vs.85).aspx
    //
    [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
    private static extern uint DsUnBind(ref IntPtr phDS);
    #endregion

    /// <summary>
    ///     Error codes available as DS_NAME_RESULT_ITEM->status
    /// </summary>
    private enum NameError
    {
        /// <summary>The name was mapped successfully.</summary>
        DS_NAME_NO_ERROR = 0,

        /// <summary>A generic processing error occurred.</summary>
        DS_NAME_ERROR_RESOLVING = 1,

        /// <summary>The name cannot be found or the caller has no access to it.</summary>
        DS_NAME_ERROR_NOT_FOUND = 2,

        /// <summary>
        ///     The function cannot resolve the lpName member to a single object. For more detailed information, check
        ///     the pDomain member.
        /// </summary>
        DS_NAME_ERROR_NOT_UNIQUE = 3,

        /// <summary>
        ///     The function resolved lpName to a single object but the object does not have a representation in the
        ///     destination name system.
        /// </summary>
        DS_NAME_ERROR_NO_MAPPING = 4,

        /// <summary>
        ///     The function resolved lpName to a domain. Most name systems do not have formats that can represent
        ///     domain objects.
        /// </summary>
        DS_NAME_ERROR_DOMAIN_ONLY = 5,

        /// <summary>
        ///     The specified format is valid for the lpName member, but it is not one that the function supports.
        /// </summary>
        DS_NAME_ERROR_NO_SYNTACTICAL_MAPPING = 6,

        /// <summary>
        ///     The function could not resolve the lpName member because it represents a name outside the forest of
        ///     the domain specified by the hDS parameter.
        /// </summary>
        DS_NAME_ERROR_TRUST_REFERRAL = 7
    }

    /// <summary>
    ///     A single result of a name mapping attempt.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct ResultItem
    {
        /// <summary>Error codes.</summary>
        public NameError Status;

        /// <summary>Domain containing the primary security principal.</summary>
        public string DomainName;

        /// <summary>The location in formatDesired syntax.</summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string Name;
    }

    /// <summary>
    ///     Contains the results of a name mapping attempt.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct DS_NAME_RESULT
    {
        /// <summary>Count of items in the rItems array.</summary>
        public uint cItems;

        /// <summary>
        ///     Pointer to an array of result items.
        /// </summary>
        public IntPtr rItems;
    }

    /// <summary>
    ///     Handle to the directory service binding.
    /// </summary>
    private IntPtr m_Handle = IntPtr.Zero;

    /// <summary>
    ///     Initializes a new instance of the <see cref="NameResolver"/> class with an existing binding handle.
    /// </summary>
    public NameResolver(IntPtr handle)
    {
        // Takes ownership of the handle as given: ReleaseHandle and Dispose will call DsUnBind on
        // it, so a caller must not unbind it separately.
        m_Handle = handle;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="NameResolver"/> class, binding to the specified computer.
    /// </summary>
    /// <param name="hostName">The name (or IP address) of the domain controller to bind to.</param>
    public NameResolver(string hostName)
    {
        // DsBind returns a Win32 status instead of throwing; a nonzero status is turned into a
        // Win32Exception naming the host, and the handle is then not usable.
        GetLastError(DsBind(null, hostName, out m_Handle), hostName);
    }

    public void SetHandle(IntPtr handle)
    {
        // Any handle held before is unbound first, so replacing it never leaks a binding; the new
        // handle becomes owned by this instance.
        ReleaseHandle();
        m_Handle = handle;
    }

    public IntPtr GetHandle()
    {
        // The handle stays owned here; a caller holding this value must not use it after
        // ReleaseHandle or Dispose.
        IntPtr tmp = m_Handle;
        return tmp;

    }

    public void ReleaseHandle()
    {
        // Zeroing after DsUnBind makes repeated calls and Dispose after SetHandle do nothing
        // instead of unbinding twice.
        if (IntPtr.Zero != m_Handle)
        {
            DsUnBind(ref m_Handle);
            m_Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    ///     Releases the binding handle used by the <see cref="NameResolver"/>.
    /// </summary>
    public void Dispose()
    {
        ReleaseHandle();
        // The type has no finalizer of its own, so an instance that is never disposed keeps its
        // binding open.
        GC.SuppressFinalize(this);
    }

    public string ToCanonicalName(string ldapName)
    {
        // Without a binding, only a syntactic conversion is requested, so the DN is converted by
        // its text alone with no directory lookup; a bound handle resolves against the directory.
        NameFlags flags = m_Handle == IntPtr.Zero ? NameFlags.DS_NAME_FLAG_SYNTACTICAL_ONLY : NameFlags.DS_NAME_NO_FLAGS;
        const NameFormat2 input = NameFormat2.DS_FQDN_1779_NAME;
        const NameFormat2 output = NameFormat2.DS_CANONICAL_NAME;

        try
        {
            return (string)Map(m_Handle, ldapName, flags, input, output);
        }
        catch (InvalidCastException e)
        {
            // InvalidCastException is the error type used for per-name mapping failures, so
            // callers catch this one type; the message gains the name that failed.
            throw new InvalidCastException(string.Format(ImageResources.ld(), ldapName, e.Message));
        }
    }

    public string ToFqdnName(string canonicalName)
    {
        try
        {
            // Unlike ToCanonicalName, this always asks for a real lookup, so a zero handle does
            // not fall back to a syntactic conversion.
            return (string)Map(m_Handle, canonicalName, NameFlags.DS_NAME_NO_FLAGS, NameFormat2.DS_CANONICAL_NAME, NameFormat2.DS_FQDN_1779_NAME);
        }
        catch (InvalidCastException e)
        {
            throw new InvalidCastException(string.Format(ImageResources.lc(), canonicalName, e.Message));
        }
    }

    public string ToNt4AccountName(string canonicalName)
    {
        try
        {
            return (string)Map(m_Handle, canonicalName, NameFlags.DS_NAME_NO_FLAGS, NameFormat2.DS_CANONICAL_NAME, NameFormat2.DS_NT4_ACCOUNT_NAME);
        }
        catch (InvalidCastException e)
        {
            throw new InvalidCastException(string.Format(ImageResources.lb(), canonicalName, e.Message));
        }
    }

    /// <summary>
    ///     Maps a single name from the offered format to the desired format.
    /// </summary>
    /// <param name="hDS"></param>
    /// <param name="name"></param>
    /// <param name="flags"></param>
    /// <param name="formatOffered"></param>
    /// <param name="formatDesired"></param>
    /// <returns>Returns the mapped name, or an empty string.</returns>
    private static string Map(IntPtr hDS, string name, NameFlags flags, NameFormat2 formatOffered, NameFormat2 formatDesired)
    {
        // Null or empty input yields an empty string without calling into ntdsapi.
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }
        string[] array = new string[] { name };
        var result = ProcessNames(hDS, flags, formatOffered, formatDesired, array);
        if (result == null)
        {
            return string.Empty;
        }

        // One name goes in, so only the first result is read; a status other than success throws
        // InvalidCastException from ExtractResult.
        return ExtractResult(result[0]);
    }

    /// <summary>
    ///     Calls the NTDSAPI DsCrackNames method and returns all mapped names found.
    /// </summary>
    /// <param name="hDS"></param>
    /// <param name="flags"></param>
    /// <param name="formatOffered"></param>
    /// <param name="formatDesired"></param>
    /// <param name="names"></param>
    /// <returns></returns>
    private static ResultItem[] ProcessNames(IntPtr hDS, NameFlags flags, NameFormat2 formatOffered, NameFormat2 formatDesired, string[] names)
    {
        var result = IntPtr.Zero;

        // The return value is a call-level status; per-name failures arrive in each item's Status
        // and are handled later.
        var err = DsCrackNames(hDS, flags, formatOffered, formatDesired, (uint)(names == null ? 0 : names.Length), names, out result);
        if (0 != err)
        {
            throw new Exception(string.Format("Failed to call DsCrackNames() with error '{0}'", err));
        }

        try
        {
            var typedResult = new DS_NAME_RESULT();
            var ptr = result;
            // cItems is the first field of DS_NAME_RESULT, so it is read directly at offset zero.
            typedResult.cItems = (uint)Marshal.ReadInt32(ptr);

            // Move reference past the padding to 'rItems' field.
            ptr = Marshal.ReadIntPtr(result, Marshal.OffsetOf(typeof(DS_NAME_RESULT), "rItems").ToInt32());
            typedResult.rItems = ptr;

            var items = new ResultItem[typedResult.cItems];

            for (int j = 0; j < typedResult.cItems; j++)
            {
                items[j] = (ResultItem)Marshal.PtrToStructure(ptr, typeof(ResultItem));
                // Items are contiguous, so each step advances by the marshaled size of ResultItem.
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(items[j]));
            }

            return items;
        }
        finally
        {
            // The result block is freed even when reading fails; the strings have already been
            // copied into managed ResultItem values, so they remain valid after this.
            DsFreeNameResult(result);
        }
    }

    /// <summary>
    ///     Returns the mapped name of a result item or throws if the item holds an error.
    /// </summary>
    /// <param name="result"></param>
    private static string ExtractResult(ResultItem result)
    {
        var text = string.Empty;

        // Check for errors in processing names
        if (0 != result.Status)
        {
            // Any non-zero status, including not found or not unique, fails the whole mapping, not
            // only the ones for which no name is given.
            throw new InvalidCastException(Output(result.Status));
        }
        if (!string.IsNullOrEmpty(result.Name))
        {
            text = result.Name;
        }

        return text;
    }

    /// <summary>
    ///     Checks the specified error code and throws an exception with the corresponding error text if it indicates
    ///     a error.
    /// </summary>
    /// <param name="errorCode"></param>
    private static void GetLastError(uint errorCode, string objectName)
    {
        switch (errorCode)
        {
            case 0:
                break;
            default:
                string errText = string.Format(ResourceLoader.ResolveString(520471089),
                    ImageResources.kt(), objectName ?? "(Could not determine)", Output((int)(errorCode)));
                throw new System.ComponentModel.Win32Exception((int)errorCode, errText);
        }
    }

    /// <summary>
    ///     Returns descriptive text of specified error code number recognized by windows.
    /// </summary>
    /// <param name="loadLibErrorNum"></param>
    private static string Output(Int32 loadLibErrorNum)
    {
        // Win32Exception is used only to look up the system message text for the code; it is never
        // thrown.
        var ex = new System.ComponentModel.Win32Exception(loadLibErrorNum);
        return ex.Message;
    }

    /// <summary>
    ///     Returns descriptive text of specified error code number mapped into friendly text.
    /// </summary>
    /// <param name="result"></param>
    private static string Output(NameError result)
    {
        // The text uses the enum member name, such as DS_NAME_ERROR_NOT_FOUND, rather than a
        // system message.
        if (result != NameError.DS_NAME_NO_ERROR)
        {
            return string.Format(ImageResources.lg(), result.ToString());
        }
        return string.Empty;
    }
}
