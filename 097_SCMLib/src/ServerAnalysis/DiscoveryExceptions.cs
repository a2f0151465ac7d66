using System;

namespace SCMLib.ServerAnalysis
{
    // The failures of the server discovery steps, each reported to the listener with its cause.

    public class AccountDomainSidException : Exception
    {
        public AccountDomainSidException() : base("The account domain SID of the server could not be read.") { }
        public AccountDomainSidException(Exception inner) : base("The account domain SID of the server could not be read.", inner) { }
    }

    public class PrimaryDomainSidException : Exception
    {
        public PrimaryDomainSidException(Exception inner) : base("The primary domain SID of the server could not be read.", inner) { }
    }

    public class PrimaryDomainException : Exception
    {
        public PrimaryDomainException(Exception inner) : base("The DNS domain name of the server could not be read.", inner) { }
    }

    public class NetbiosNameException : Exception
    {
        public NetbiosNameException(Exception inner) : base("The NetBIOS name of the server could not be read.", inner) { }
    }

    public class AdLookupException : Exception
    {
        public AdLookupException(Exception inner) : base("The server's computer account could not be looked up in Active Directory.", inner) { }
    }
}
