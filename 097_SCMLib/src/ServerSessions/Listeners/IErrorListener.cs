using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions.Listeners
{
    public interface IErrorListener
    {
    }
}
