using System;
using System.Collections.Generic;

namespace SCMLib.ConfigurationManagement
{
    public interface ICustomSettingHandler2
    {
    }
}
