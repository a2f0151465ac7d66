/*
 * Summarizes a refresh as a list of categorized errors and a flag.
 */
using System.Collections.Generic;
using MembershipTracker.ErrorCollector;

namespace MembershipTracker.Interfaces.Core
{
    public interface IRefreshResult
    {
        IList<RefreshInfo> Errors { get; }

        bool HasError { get; }
    }
}
