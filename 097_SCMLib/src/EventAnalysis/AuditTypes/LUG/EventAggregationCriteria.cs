/*
 * Describes what a later event must look like to be joined with an earlier one. It holds the
 * accepted event ids, the details the event must carry, and an Ending flag that this class only
 * stores.
 */
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Filters.Comparers;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
public class EventAggregationCriteria
{
    private List<int> _waitEventIds = new List<int>();
    private List<IScDetail> _waitDetails = new List<IScDetail>();

    private bool ending;
    public EventAggregationCriteria(params int[] waitEventIds)
    {
        WaitEventIds.AddRange(waitEventIds);
    }

    public List<int> WaitEventIds
    {
        get
        {
            return _waitEventIds;
        }
        set
        {
            _waitEventIds = value;
        }
    }

    public List<IScDetail> WaitDetails
    {
        get
        {
            return _waitDetails;
        }
        set
        {
            _waitDetails = value;
        }
    }

    public bool Ending
    {
        get
        {
            return ending;
        }
        set
        {
            ending = value;
        }
    }

    /// <summary>
    /// The event id must be in WaitEventIds, so an empty list never matches. Every WaitDetails
    /// entry must also be found in the event's DetailsList under PropertiesFullComparer. With no
    /// WaitDetails, the id alone decides, and extra details on the event are ignored.
    /// </summary>
    public bool Match(AnalyzedLugEvent lugEvent)
    {
        if (WaitEventIds.Count == 0 || !WaitEventIds.Contains(lugEvent.EventId))
        {
            return false;
        }
        if (WaitDetails.Count != 0)
        {
            if (lugEvent.DetailsList.Count == 0)
            {
                return false;
            }
            HashSet<IScDetail> hashSet = new HashSet<IScDetail>(lugEvent.DetailsList, new PropertiesFullComparer());
            foreach (IScDetail waitDetail in WaitDetails)
            {
                if (!hashSet.Contains(waitDetail))
                {
                    return false;
                }
            }
        }
        return true;
    }
}
}
