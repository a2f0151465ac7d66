namespace PrivaLio.SqlServerManagement
{
    /// <summary>
    /// Represents bitness of the wmi provider installed on the server
    /// </summary>
    public enum WMIProviderArchitecture
    {
        /// <summary>
        /// The numbers equal the bitness itself, so casting to int gives 32 or 64 directly.
        /// </summary>
        x32 = 32,
        x64 = 64,
    }
}
