/*
 * Filter contract: takes an event record, server and who string, returns a bool, and hands back a
 * detail collection through out.
 */
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace Ellavan.WSA.ChangesProcessing
{
    public interface IActivityRecordOmit
    {
        bool IsActivityRecordOmit(ScEvent record, string server, string who, out ICollection<IScDetail> omittedDetails);
    }
}
