/*
 * Selects CONNECT requests whose URI stem matches the auth login pattern, labels each with its
 * user agent, and counts records as one when user agent and client address both match.
 */
using System;
using System.Linq.Expressions;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Services.API.IISLogging;
using Ellavan.ALE.Services.API.Queries;

internal sealed class UserAgentLogFilter : LogFilterBase
{
    public override string Title => ResourceStrings.GetTitleText();

    protected override void ApplyCriteria(ComposeCriteria<IISLogRecordData> criteria) =>
                criteria.And(x => x.Method == "CONNECT").And(x => x.UriStem.Match(@"\/auth\/login.*"));

    protected override string GetDescription(IISLogRecord x) => ResourceStrings.GetUserAgentFormat().AsFormat(x.UserAgent);

    /// <summary>
    /// User agents are compared exactly, so agents that differ only in case count as different.
    /// </summary>
    protected override bool IsSameRecord(IISLogRecord first, IISLogRecord second) => first.UserAgent == second.UserAgent && first.Address.Equals(second.Address);
}
