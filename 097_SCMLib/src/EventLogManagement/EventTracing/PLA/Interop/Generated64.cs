/*
 * Declares managed views of four COM interfaces so the program can drive data collectors and data
 * collector sets through runtime-callable wrappers. A set reaches its collectors through
 * DataCollectors, a collection that can build a collector from a DataCollectorType or from XML,
 * and each collector refers back to its set through DataCollectorSet. IDataCollectorSetCollection
 * groups sets and has GetDataCollectorSets taking a server and filter. Every member is an
 * InternalCall with no PreserveSig, so the runtime forwards each call to the COM object and turns
 * a failing HRESULT into a COMException.
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With no InterfaceType attribute the runtime treats this as a dual interface and makes
    /// early-bound calls through vtable slots in declaration order, each property accessor taking
    /// its own slot. Inserting, removing or reordering members, or dropping a setter, shifts every
    /// later slot and sends calls to the wrong native method. The TypeLibType flags only record how
    /// the type library describes the interface.
    /// </summary>
    [Guid("038374FF-098B-11D8-9414-505054503030"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IDataCollector
    {
        /// <summary>
        /// The setter is flagged restricted and hidden, which keeps it out of type browsers and
        /// scripting languages but not out of calls made through this interface.
        /// </summary>
        [DispId(0x60020000)]
        IDataCollectorSet DataCollectorSet { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)] get; [param: In, MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden), DispId(0x60020000)] set; }
        /// <summary>
        /// Read-only here; the only way shown to choose a collector's type is the type argument of
        /// IDataCollectorCollection.CreateDataCollector. ComAliasName only records the type library
        /// alias, and the enum crosses as its underlying integer.
        /// </summary>
        [DispId(0x60020002), ComAliasName("DataCollectorType")]
        DataCollectorType DataCollectorType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020002)] get; }
        /// <summary>
        /// The setter carries no MarshalAs, but a string parameter on a COM interface method
        /// defaults to BSTR, so it marshals like the getter's return.
        /// </summary>
        [DispId(0x60020003)]
        string FileName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020003)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020003)] set; }
        [DispId(0x60020005), ComAliasName("AutoPathFormat")]
        AutoPathFormat FileNameFormat { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020005)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020005)] set; }
        [DispId(0x60020007)]
        string FileNameFormatPattern { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020007)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020007)] set; }
        [DispId(0x60020009)]
        string LatestOutputLocation { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020009)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020009)] set; }
        /// <summary>
        /// A bool with no MarshalAs on a COM interface crosses as VARIANT_BOOL, a 2-byte value
        /// where true is -1 and false is 0, not as a 4-byte Win32 BOOL; LogCircular and
        /// LogOverwrite work the same way.
        /// </summary>
        [DispId(0x6002000b)]
        bool LogAppend { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000b)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000b)] set; }
        [DispId(0x6002000d)]
        bool LogCircular { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000d)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000d)] set; }
        [DispId(0x6002000f)]
        bool LogOverwrite { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000f)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000f)] set; }
        /// <summary>
        /// The lower-case name is only the managed member name; the call itself goes by vtable slot
        /// or DispId, so renaming it does not change which native member runs.
        /// </summary>
        [DispId(0x60020011)]
        string name { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020011)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020011)] set; }
        /// <summary>
        /// Get-only, unlike LatestOutputLocation just above; CreateOutputLocation also returns a
        /// location string.
        /// </summary>
        [DispId(0x60020013)]
        string OutputLocation { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020013)] get; }
        /// <summary>
        /// The setter is restricted and hidden like the DataCollectorSet setter.
        /// </summary>
        [DispId(0x60020014)]
        int Index { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020014)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020014), TypeLibFunc(TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden)] set; }
        /// <summary>
        /// Get-only; the XML can be replaced only through SetXml.
        /// </summary>
        [DispId(0x60020016)]
        string Xml { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020016)] get; }
        /// <summary>
        /// The XML text goes in as a BSTR, and the returned IValueMap comes back as an interface
        /// pointer wrapped in a new runtime-callable wrapper.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020017)]
        IValueMap SetXml([In, MarshalAs(UnmanagedType.BStr)] string Xml);
        /// <summary>
        /// Latest crosses as VARIANT_BOOL and the result as a BSTR.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x60020018), MethodImpl(MethodImplOptions.InternalCall)]
        string CreateOutputLocation([In] bool Latest);
    }

    /// <summary>
    /// FNonExtensible states that the object's IDispatch exposes only the members listed here.
    /// Deriving from IEnumerable lets C# foreach walk the collection.
    /// </summary>
    [Guid("03837502-098B-11D8-9414-505054503030"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IDataCollectorCollection : IEnumerable
    {
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
        /// <summary>
        /// The index crosses as a VARIANT, so an int arrives as VT_I4 and a string as VT_BSTR;
        /// which kinds the COM object accepts is up to that object. DispId 0 makes this the default
        /// member for late-bound callers.
        /// </summary>
        [DispId(0)]
        IDataCollector this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Redeclared with new so it holds its own vtable slot right after the indexer getter.
        /// DispId -4 is the standard enumerator id, and the runtime wraps the returned IEnumVARIANT
        /// as an IEnumerator for foreach.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// Add needs a collector interface pointer, while Remove below takes a VARIANT, so Remove
        /// can be given any value a VARIANT can carry.
        /// </summary>
        [DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)]
        void Add([MarshalAs(UnmanagedType.Interface)] IDataCollector collector);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020004)]
        void Remove([MarshalAs(UnmanagedType.Struct)] object collector);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020005)]
        void Clear();
        /// <summary>
        /// Takes a whole collection of the same interface type rather than an array.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020006)]
        void AddRange([MarshalAs(UnmanagedType.Interface)] IDataCollectorCollection collectors);
        /// <summary>
        /// Returns the new collector and also hands back an IValueMap through the out parameter,
        /// which the COM call fills, so callers must supply a variable even if they ignore it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020007)]
        IDataCollector CreateDataCollectorFromXml([In, MarshalAs(UnmanagedType.BStr)] string bstrXml, [MarshalAs(UnmanagedType.Interface)] out IValueMap pValidation);
        /// <summary>
        /// The enum argument crosses as its underlying integer; the result is wrapped like any
        /// other returned interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020008)]
        IDataCollector CreateDataCollector([In, ComAliasName("DataCollectorType")] DataCollectorType type);
    }

    /// <summary>
    /// Dual and extensible like IDataCollector, so the same rule holds: member order fixes the
    /// vtable layout and must not change.
    /// </summary>
    [Guid("03837520-098B-11D8-9414-505054503030"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IDataCollectorSet
    {
        /// <summary>
        /// Get-only: the collection is reached through this getter and changed through its own Add,
        /// Remove, Clear and AddRange.
        /// </summary>
        [DispId(0x60020000)]
        IDataCollectorCollection DataCollectors { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)] get; }
        /// <summary>
        /// uint crosses as an unsigned 32-bit value, so values up to 4294967295 pass unchanged;
        /// converting an int of -1 without a check would arrive as 4294967295.
        /// </summary>
        [DispId(0x60020001)]
        uint Duration { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020001)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020001)] set; }
        [DispId(0x60020003)]
        string Description { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020003)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020003)] set; }
        /// <summary>
        /// Read-only companion of Description; DisplayNameUnresolved below pairs with DisplayName
        /// the same way.
        /// </summary>
        [DispId(0x60020005)]
        string DescriptionUnresolved { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020005)] get; }
        [DispId(0x60020006)]
        string DisplayName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020006)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020006)] set; }
        [DispId(0x60020008)]
        string DisplayNameUnresolved { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020008)] get; }
        /// <summary>
        /// Both directions use a SAFEARRAY of BSTR, so the managed string[] maps to a
        /// one-dimensional array of COM strings.
        /// </summary>
        [DispId(0x60020009)]
        string[] Keywords { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020009)] get; [param: In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020009)] set; }
        [DispId(0x6002000b)]
        string LatestOutputLocation { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000b)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000b)] set; }
        /// <summary>
        /// DispId 0 makes name the default member for late-bound callers and breaks the 0x6002xxxx
        /// run: ids go from 0x6002000b for LatestOutputLocation, which has get and set, straight to
        /// 0x6002000e for OutputLocation. Get-only here; Query and Commit both take a name
        /// argument.
        /// </summary>
        [DispId(0)]
        string name { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get; }
        [DispId(0x6002000e)]
        string OutputLocation { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000e)] get; }
        [DispId(0x6002000f)]
        string RootPath { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000f)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000f)] set; }
        [DispId(0x60020011)]
        bool Segment { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020011)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020011)] set; }
        [DispId(0x60020013)]
        uint SegmentMaxDuration { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020013)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020013)] set; }
        /// <summary>
        /// [param: In] on a by-value setter restates the default direction and changes nothing in
        /// marshaling.
        /// </summary>
        [DispId(0x60020015)]
        uint SegmentMaxSize { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020015)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020015)] set; }
        [DispId(0x60020017)]
        uint SerialNumber { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020017)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020017)] set; }
        [DispId(0x60020019)]
        string Server { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020019)] get; }
        /// <summary>
        /// Read-only enum crossing as its underlying integer.
        /// </summary>
        [DispId(0x6002001a), ComAliasName("DataCollectorSetStatus")]
        DataCollectorSetStatus Status { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002001a)] get; }
        [DispId(0x6002001b)]
        string Subdirectory { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002001b)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002001b)] set; }
        [DispId(0x6002001d), ComAliasName("AutoPathFormat")]
        AutoPathFormat SubdirectoryFormat { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002001d)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002001d)] set; }
        [DispId(0x6002001f)]
        string SubdirectoryFormatPattern { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002001f)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002001f)] set; }
        [DispId(0x60020021)]
        string Task { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020021)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020021)] set; }
        [DispId(0x60020023)]
        bool TaskRunAsSelf { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020023)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020023)] set; }
        [DispId(0x60020025)]
        string TaskArguments { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020025)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020025)] set; }
        [DispId(0x60020027)]
        string TaskUserTextArguments { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020027)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020027)] set; }
        /// <summary>
        /// Returns an interface pointer to the schedule collection; there is no setter, so
        /// schedules can only be changed through that object.
        /// </summary>
        [DispId(0x60020029)]
        IScheduleCollection Schedules { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020029)] get; }
        [DispId(0x6002002a)]
        bool SchedulesEnabled { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002002a)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002002a)] set; }
        [DispId(0x6002002c)]
        string UserAccount { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002002c)] get; }
        [DispId(0x6002002d)]
        string Xml { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002002d)] get; }
        [DispId(0x6002002e)]
        string Security { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002002e)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002002e)] set; }
        [DispId(0x60020030)]
        bool StopOnCompletion { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020030)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020030)] set; }
        [DispId(0x60020032)]
        IDataManager DataManager { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020032)] get; }
        /// <summary>
        /// Both arguments cross as BSTRs; with no return value, failure can only surface as a
        /// COMException.
        /// </summary>
        [DispId(0x60020033), MethodImpl(MethodImplOptions.InternalCall)]
        void SetCredentials([MarshalAs(UnmanagedType.BStr)] string user, [MarshalAs(UnmanagedType.BStr)] string password);
        /// <summary>
        /// Query and Commit take the same name and Server pair as BSTR arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020034)]
        void Query([In, MarshalAs(UnmanagedType.BStr)] string name, [In, MarshalAs(UnmanagedType.BStr)] string Server);
        /// <summary>
        /// mode crosses as its underlying integer, and the IValueMap result comes back as an
        /// interface pointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020035)]
        IValueMap Commit([In, MarshalAs(UnmanagedType.BStr)] string name, [In, MarshalAs(UnmanagedType.BStr)] string Server, [ComAliasName("CommitMode")] CommitMode mode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020036)]
        void Delete();
        /// <summary>
        /// The lower-case start is only the managed name; Synchronous crosses as VARIANT_BOOL for
        /// both start and Stop, and each managed call returns when the COM method returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020037)]
        void start([In] bool Synchronous);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020038)]
        void Stop([In] bool Synchronous);
        /// <summary>
        /// Attribute order has no effect: the return MarshalAs still applies to the IValueMap
        /// result, as on IDataCollector.SetXml.
        /// </summary>
        [DispId(0x60020039), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IValueMap SetXml([In, MarshalAs(UnmanagedType.BStr)] string Xml);
        /// <summary>
        /// Key and value are plain BSTR strings; GetValue below reads a value back by the same key.
        /// </summary>
        [DispId(0x6002003a), MethodImpl(MethodImplOptions.InternalCall)]
        void SetValue([MarshalAs(UnmanagedType.BStr)] string Key, [MarshalAs(UnmanagedType.BStr)] string Value);
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x6002003b), MethodImpl(MethodImplOptions.InternalCall)]
        string GetValue([MarshalAs(UnmanagedType.BStr)] string Key);
    }

    /// <summary>
    /// Same shape as IDataCollectorCollection, with DispId 0 for the indexer, 1 for Count and -4
    /// for the enumerator, and the same rule that member order fixes the vtable.
    /// </summary>
    [Guid("03837524-098B-11D8-9414-505054503030"), ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IDataCollectorSetCollection : IEnumerable
    {
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
        [DispId(0)]
        IDataCollectorSet this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        new IEnumerator GetEnumerator();
        [DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)]
        void Add([MarshalAs(UnmanagedType.Interface)] IDataCollectorSet set);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020004)]
        void Remove([MarshalAs(UnmanagedType.Struct)] object set);
        [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)]
        void Clear();
        [DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall)]
        void AddRange([MarshalAs(UnmanagedType.Interface)] IDataCollectorSetCollection sets);
        /// <summary>
        /// Returns nothing; Server and filter cross as BSTRs, and any failure comes back as a
        /// COMException.
        /// </summary>
        [DispId(0x60020007), MethodImpl(MethodImplOptions.InternalCall)]
        void GetDataCollectorSets([In, MarshalAs(UnmanagedType.BStr)] string Server, [In, MarshalAs(UnmanagedType.BStr)] string filter);
    }
}
