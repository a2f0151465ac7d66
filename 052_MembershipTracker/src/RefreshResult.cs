/*
 * Collects refresh errors: each reported error is traced with its group and exception text, then
 * stored, and HasError becomes true once any has been stored.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Core;
using MembershipTracker.Tracing;

internal class RefreshResult : IRefreshResult, IRefreshErrorSink
{
	private readonly List<RefreshInfo> _errors = new List<RefreshInfo>();

	public IList<RefreshInfo> Errors => _errors;

	public bool HasError => _errors.Count > 0;

	public void ReportError(RefreshInfoGroup refreshInfoGroup, Exception e)
	{
		TraceLogger.TraceError(StringResolver.GetString(1705629372), refreshInfoGroup.ToString(), e.ToString());
		_errors.Add(new RefreshInfo(refreshInfoGroup, e));
	}
}
