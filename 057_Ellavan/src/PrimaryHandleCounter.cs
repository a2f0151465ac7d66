/*
 * A registry key handle wrapper, made empty or from an existing handle, that closes its key
 * through RegistryNative.CloseKey.
 */
using System;
internal sealed class PrimaryHandleCounter : RegistryKeyHandleBase
{
    public PrimaryHandleCounter()
    {
    }

    public PrimaryHandleCounter(IntPtr handle) : base(handle)
    {
    }

    protected override int ReleaseHandle(nint handle)
    {
        return RegistryNative.CloseKey(handle);
    }
}
