namespace SCMLib.DataCollecting.DNS_Api
{
    /// <summary>
    /// DNS record types (the wire type codes; WINS and WINSR are the Microsoft ones).
    /// </summary>
    public enum DnsType : ushort
    {
        None = 0,
        A = 1,
        NS = 2,
        MD = 3,
        MF = 4,
        CNAME = 5,
        SOA = 6,
        MB = 7,
        MG = 8,
        MR = 9,
        WKS = 11,
        PTR = 12,
        HINFO = 13,
        MINFO = 14,
        MX = 15,
        TEXT = 16,
        RP = 17,
        AFSDB = 18,
        X25 = 19,
        ISDN = 20,
        RT = 21,
        SIG = 24,
        KEY = 25,
        AAAA = 28,
        LOC = 29,
        NXT = 30,
        SRV = 33,
        ATMA = 34,
        NAPTR = 35,
        DNAME = 39,
        DS = 43,
        RRSIG = 46,
        DNSKEY = 48,
        DHCID = 49,
        WINS = 0xFF01,
        WINSR = 0xFF02
    }
}
