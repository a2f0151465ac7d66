using System;
using System.Collections.Generic;

namespace SCMLib.ServiceManagement
{
    public class Service
    {
    }
}
