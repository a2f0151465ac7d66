/*
 * Managed layouts for the records that advapi32 service calls write into unmanaged buffers, which
 * WindowsServiceReader reads with Marshal.PtrToStructure. Because these structs use sequential
 * layout, the order of the fields must match the native order.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable SA1401, IDE1006, CA1707, CA2101, SA1313, SA1204
internal struct ServiceStatusProcess
{
    public ServiceType ServiceType;
    public int CurrentState;
    public int ControlsAccepted;
    public int Win32ExitCode;
    public int ServiceSpecificExitCode;
    public int CheckPoint;
    public int WaitHint;
}

/// <summary>
/// Fixed-size fields plus string pointers that point into the caller's buffer, past the struct
/// itself.
/// </summary>
internal struct ServiceConfig
{
    [MarshalAs(UnmanagedType.U4)]
    public UInt32 ServiceType;
    [MarshalAs(UnmanagedType.U4)]
    public UInt32 StartType;
    [MarshalAs(UnmanagedType.U4)]
    public UInt32 ErrorControl;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string BinaryPathName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string LoadOrderGroup;
    [MarshalAs(UnmanagedType.U4)]
    public UInt32 TagId;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Dependencies;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string ServiceStartName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string DisplayName;
}

/// <summary>
/// Two string pointers followed by the status block stored inline; its marshaled size is the stride
/// used to walk the enumeration buffer.
/// </summary>
internal struct ServiceStatusEntry
{
    [MarshalAs(UnmanagedType.LPTStr)]
    public string ServiceName;
    [MarshalAs(UnmanagedType.LPTStr)]
    public string DisplayName;
    [MarshalAs(UnmanagedType.Struct)]
    public ServiceStatusProcess ServiceStatus;
}
#pragma warning restore SA1401, IDE1006, CA1707, CA2101, SA1313, SA1204
