using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal interface ITypedCursor<T> : IRecordCursor, IStartable
{
    /// <summary>
    /// SpecialName lets this Current stand beside the object-returning Current of IRecordCursor as
    /// a typed accessor.
    /// </summary>
    [SpecialName]
    new T Current();
}

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7")]
internal interface INativeQuery
{
    /// <summary>
    /// PreserveSig returns the native HRESULT as an int instead of throwing, so callers must check
    /// it themselves.
    /// </summary>
    [PreserveSig]
    int Query(ref WideNameRecord record);
    [PreserveSig]
    int Resolve(IntPtr parent, out NativeHandle result);
}

/// <summary>
/// The offsets assume 8-byte pointers, so this layout matches the native structure only in a 64-bit
/// process; string fields at these offsets are marshalled as pointers.
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 8)]
internal struct ExplicitLayoutRecord
{
    [FieldOffset(0)]
    public uint Size;
    [FieldOffset(4)]
    public uint Reserved;
    [FieldOffset(8)]
    public IntPtr Handle;
    [FieldOffset(16)]
    public IntPtr Context;
    [FieldOffset(24)]
    public IntPtr Parent;
    [FieldOffset(32)]
    public string Title;
    [FieldOffset(40)]
    public uint Style;
    [FieldOffset(48)]
    public string Caption;
    [FieldOffset(56)]
    public IntPtr Icon;
    [FieldOffset(64)]
    public IntPtr Callback;
    [FieldOffset(72)]
    public IntPtr Data;
    [FieldOffset(80)]
    public IntPtr Extra;
    [FieldOffset(88)]
    public IntPtr Tail;
}

/// <summary>
/// Without ComImport, these Guid-tagged interfaces are used only through COM objects that the
/// runtime hands back.
/// </summary>
[Guid("148BD52B-A2AB-11CE-B11F-00AA00530503")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IBindingContext
{
    /// <summary>
    /// The descriptor is marshalled both ways, so the native side may fill in or change the fields
    /// the caller passed in.
    /// </summary>
    void Get([In, Out, MarshalAs(UnmanagedType.Struct)] ref ItemDescriptor descriptor);
    void Set([In, Out, MarshalAs(UnmanagedType.Struct)] ref ItemDescriptor descriptor);
    void GetHandle(out IntPtr handle);
}

[Guid("148BD524-A2AB-11CE-B11F-00AA00530503")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IBindingEnumerator
{
    void GetItem(out ushort index, [MarshalAs(UnmanagedType.Interface)] out IBindingContext item);
    void Select([In] ushort index);
    void GetIndex(out ushort count);
    void GetItemAt([In] ushort index, [MarshalAs(UnmanagedType.Interface)] out IBindingContext item);
    void GetHandleAt([In] ushort index, out IntPtr handle);
    /// <summary>
    /// The count is passed by reference, so the caller supplies a capacity and reads back the
    /// number actually returned.
    /// </summary>
    void FindRange([In, MarshalAs(UnmanagedType.Struct)] ref DateTimeRecord begin, [In, MarshalAs(UnmanagedType.Struct)] ref DateTimeRecord end, ref ushort count, out IntPtr result);
    void Fill([In, Out, MarshalAs(UnmanagedType.Struct)] ref DateTimeRecord record);
    void SetRange([In] ushort first, [In] ushort second);
    void GetRange(out ushort first, out ushort second);
    void Begin();
    void End();
    void Move([In] uint first, [In] uint second);
    void Read([In, Out, MarshalAs(UnmanagedType.Struct)] ref DateTimeRecord record);
    void GetErrorCode([MarshalAs(UnmanagedType.Error)] out int code);
    void GetCount(out uint count);
    void SetName([In, MarshalAs(UnmanagedType.LPWStr)] string name);
    void GetNative(out IntPtr native);
    void SetTitle([In, MarshalAs(UnmanagedType.LPWStr)] string title);
    void GetTitleHandle(out IntPtr handle);
    /// <summary>
    /// SizeParamIndex 0 makes the length argument give the number of bytes marshalled, so it must
    /// not exceed data.Length.
    /// </summary>
    void WriteBytes([In] ushort length, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 0)] byte[] data);
    void GetKeyHandle(out ushort length, out IntPtr handle);
    void Activate([In] ushort value);
    void GetActive(out ushort value);
    void Deactivate([In] ushort value);
    void GetFlags(out ushort flags);
    void SetFlags([In] uint flags);
    void GetStyle(out uint style);
    void Rename([In, MarshalAs(UnmanagedType.LPWStr)] string oldName, [In, MarshalAs(UnmanagedType.LPWStr)] string newName);
    void GetPath(out IntPtr path);
    void Append([In, MarshalAs(UnmanagedType.LPWStr)] string value);
    void GetBuffer(out IntPtr buffer);
    void SetLabel([In, MarshalAs(UnmanagedType.LPWStr)] string label);
    void GetLabel(out IntPtr label);
    void SetComment([In, MarshalAs(UnmanagedType.LPWStr)] string comment);
    void GetComment(out IntPtr comment);
    void SetMode([In] uint mode);
    void GetMode(out uint mode);
    void SetLevel([In] uint level);
    void GetLevel(out uint level);
    void SetOrder([In] uint order);
    void GetOrder(out uint order);
}

internal sealed class CommonControlsNative
{
    /// <summary>
    /// The header goes by reference, and the int result is the native return value, with no
    /// last-error captured.
    /// </summary>
    [DllImport("comctl32.dll", EntryPoint = "PropertySheet")]
    public static extern int PropertySheet([In, MarshalAs(UnmanagedType.Struct)] ref PropertySheetHeader header);
}

[ComImport]
[Guid("e2d3ec9b-d041-445a-8f16-4748de8fb1cf")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface INamedValueStore
{
    [PreserveSig]
    int Query(ref WideNameRecord record);
    [PreserveSig]
    int Resolve(IntPtr parent, out NativeHandle result);
    [PreserveSig]
    int Register(string name, string value);
}

/// <summary>
/// With no string fields, CharSet.Auto has no effect on this layout; the fields stay in declaration
/// order.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct ItemInfo
{
    public UIntTriple Info;
    public uint Count;
}

internal struct VersionTriplet
{
    public ushort Major;
    public ushort Minor;
    public ushort Revision;
}

internal interface ISourceProvider
{
    IRecordCursor GetSource();
}

/// <summary>
/// Field order matches the Win32 SYSTEMTIME layout, in which DayOfWeek comes before Day.
/// </summary>
internal struct DateTimeRecord
{
    public ushort Year;
    public ushort Month;
    public ushort DayOfWeek;
    public ushort Day;
    public ushort Hour;
    public ushort Minute;
    public ushort Second;
    public ushort Milliseconds;
}

[Guid("4086658a-cbbb-11cf-b604-00c04fd8d565")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IOperationSink
{
    void Create([In] int kind, [In] bool flag, out IntPtr result);
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct UIntTriple
{
    public uint First;
    public uint Second;
    public uint Third;
}

[Guid("148BD528-A2AB-11CE-B11F-00AA00530503")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICursorSource
{
    /// <summary>
    /// A non-zero return can still carry items, so fetched must be read rather than assumed to
    /// equal count.
    /// </summary>
    [PreserveSig]
    int Lookup([In] uint count, out IntPtr items, out uint fetched);
    void Remove([In] uint count);
    void Release();
    void Clone([MarshalAs(UnmanagedType.Interface)] out ICursorSource clone);
}

internal interface IRecordCursor
{
    bool MoveNext();
    object Current();
    void Reset();
}

/// <summary>
/// Name is marshalled as a pointer to a UTF-16 string whatever CharSet says, and the pointer fields
/// change the struct size between 32-bit and 64-bit processes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct WideNameRecord
{
    public uint Id;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    public uint Kind;
    public IntPtr Pointer;
    public uint Flags;
    public uint Index;
    public IntPtr Handle;
}

internal interface IStartable
{
    void Start();
}

internal struct TaggedValue
{
    public uint Tag;
    public IntPtr Offset;
    public object Payload;
}
