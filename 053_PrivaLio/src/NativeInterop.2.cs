using System;
using System.Runtime.InteropServices;

/// <summary>
/// A native handle returned by INativeQuery.Resolve and INamedValueStore.Resolve.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct NativeHandle
{
    public IntPtr Value;
}

/// <summary>
/// The item that IBindingContext gets and sets. Nothing in the product calls those members, so only
/// its size-and-handle head is written here.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ItemDescriptor
{
    public uint Size;
    public IntPtr Handle;
}

/// <summary>
/// The Win32 PROPSHEETHEADER passed to comctl32's PropertySheet.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct PropertySheetHeader
{
    public int dwSize;
    public int dwFlags;
    public IntPtr hwndParent;
    public IntPtr hInstance;
    public IntPtr hIcon;
    public string pszCaption;
    public int nPages;
    public IntPtr nStartPage;
    public IntPtr phpage;
    public IntPtr pfnCallback;
}
