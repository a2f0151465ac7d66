internal sealed class PrimaryHandleCounter : RegistryKeyHandleBase
{
    /// <summary>
    /// Closes the native key handle and hands back the close call's status code.
    /// </summary>
    protected override int ReleaseHandle(nint handle)
    {
        return RegistryNative.CloseKey(handle);
    }
}
