using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.EllavanLogging;
using System;

namespace SCMLib.StaticReports
{
    public interface IBulkInitiator : IDisposable
    {
        void InitBulkOperation();
    }
}
