using System;
using System.Collections.Generic;

namespace SCMLib.TaskInfo.Version3
{
    public interface ICustomSettingHandler2
    {
    }
}
