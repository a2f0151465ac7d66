using System;
using System.Runtime.InteropServices;

/// <summary>
/// The visual styles (uxtheme) and GDI calls ThemedLabel paints with. The class was not shipped
/// and its member names are hidden, so each member keeps the name ThemedLabel calls it by and
/// names the Windows function it binds to.
/// </summary>
internal static class NativeMethods
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeRect
    {
        public int po;
        public int pp;
        public int pq;
        public int pr;
    }

    /// <summary>
    /// DTBGOPTS: its size, the flags, and the clip rectangle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DrawThemeOptions
    {
        public uint oz;
        public uint pa;
        public NativeRect pb;
    }

    [DllImport("uxtheme.dll", EntryPoint = "IsAppThemed")]
    internal static extern bool ox();

    [DllImport("uxtheme.dll", EntryPoint = "OpenThemeData", CharSet = CharSet.Unicode)]
    internal static extern IntPtr ow(IntPtr hwnd, string classList);

    [DllImport("uxtheme.dll", EntryPoint = "CloseThemeData")]
    internal static extern int oo(IntPtr theme);

    [DllImport("uxtheme.dll", EntryPoint = "DrawThemeBackgroundEx")]
    internal static extern int oq(IntPtr theme, IntPtr hdc, int partId, int stateId, ref NativeRect rect, ref DrawThemeOptions options);

    [DllImport("uxtheme.dll", EntryPoint = "GetThemeSysColorBrush")]
    internal static extern IntPtr ot(IntPtr theme, int colorId);

    [DllImport("uxtheme.dll", EntryPoint = "GetThemeSysColor")]
    internal static extern uint os(IntPtr theme, int colorId);

    [DllImport("user32.dll", EntryPoint = "FillRect")]
    internal static extern int oy(IntPtr hdc, ref NativeRect rect, IntPtr brush);

    [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    internal static extern bool oh(IntPtr handle);

    /// <summary>
    /// RGB: a COLORREF from its channels.
    /// </summary>
    internal static uint ol(byte r, byte g, byte b)
    {
        return (uint)(r | (g << 8) | (b << 16));
    }

    internal static byte oi(uint color)
    {
        return (byte)color;
    }

    internal static byte oj(uint color)
    {
        return (byte)(color >> 8);
    }

    internal static byte ok(uint color)
    {
        return (byte)(color >> 16);
    }
}
