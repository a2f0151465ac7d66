using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.SessionProvider
{
    public interface IServerSessionProvider
    {
    }
}
