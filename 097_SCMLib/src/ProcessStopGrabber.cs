using System;
using System.Collections.Generic;

namespace SCMLib
{
    public class ProcessStopGrabber
    {
    }
}
