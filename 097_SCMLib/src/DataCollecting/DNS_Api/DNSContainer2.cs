using System;
using System.Collections.Generic;

namespace SCMLib.DataCollecting.DNS_Api
{
    public class DNSContainer2
    {
    }
}
