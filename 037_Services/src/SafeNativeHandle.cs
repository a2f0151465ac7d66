/*
 * A safe handle that closes through LogonNative.CloseHandle and treats zero and minus one as
 * invalid.
 */
using Microsoft.Win32.SafeHandles;

internal sealed class SafeNativeHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public SafeNativeHandle()
        : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        return LogonNative.CloseHandle(handle);
    }
}
