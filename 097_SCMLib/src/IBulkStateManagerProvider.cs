using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StaticReports;
using System;
using System.Collections.Generic;

namespace SCMLib
{
    public interface IBulkStateManagerProvider
    {
        IBulkInitiator GetBulkInitiator(IReportingSettings reportingSettings);
    }
}
