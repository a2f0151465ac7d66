using Ellavan.AuditCore;
using SCMLib.StateInTime.Library.Common.ConfigurationProvider;
using SCMLib.StateInTime.Library.Common.Provider;
using SCMLib.StateInTime.Library.Common.Threading;
using System;
using System.Collections.Generic;

namespace SCMLib.ConfigurationManagement
{
    public interface ICustomSettingHandler2
    {
        void OnNodeChange(IACNode node, string mpGuid);
        string Path { get; }
    }
}
