using System;
using System.Collections.Generic;

namespace SCMLib.DataCollecting
{
    public class ErrorHandler
    {
    }
}
