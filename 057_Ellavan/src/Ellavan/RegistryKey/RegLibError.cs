namespace Ellavan.RegistryKey
{
    /// <summary>
    /// Result codes of the IRegistryKey calls (Win32 error codes).
    /// </summary>
    public static class RegLibError
    {
        public const int S_OK = 0;
    }
}
