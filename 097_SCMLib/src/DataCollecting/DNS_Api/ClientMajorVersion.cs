namespace SCMLib.DataCollecting.DNS_Api
{
    /// <summary>
    /// The DNS server RPC client version the calls use.
    /// </summary>
    public enum ClientMajorVersion
    {
        Win2K = 0,
        DotNet = 1,
        Longhorn = 2
    }
}
