using System;
using System.Collections.Generic;

namespace SCMLib.DataCollecting.DNS_Api
{
    public struct DnsAddr
    {
    }
}
