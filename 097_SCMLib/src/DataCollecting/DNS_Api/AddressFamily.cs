namespace SCMLib.DataCollecting.DNS_Api
{
    /// <summary>
    /// Address family of a DNS server address (the sockaddr family numbers).
    /// </summary>
    internal enum AddressFamily : ushort
    {
        Ipv4 = 2,
        Ipv6 = 23
    }
}
