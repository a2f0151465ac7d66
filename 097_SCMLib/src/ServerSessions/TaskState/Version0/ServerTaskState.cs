using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions.TaskState.Version0
{
    public class ServerTaskState
    {
    }
}
