/*
 * Long operation that takes a monitoring plan id and a server name and passes both to the task
 * monitor's PushSession. The outer class only hands out Impl through GetImpl. Impl's ThreadImpl
 * reads the deserialized SessionInfo from the owning operation's Param and records any failure in
 * the result instead of throwing it.
 */
using SCMLib.Agent;
using SCMLib.Agent.Http;
using SCMLib.Agent.NamedPipe.Operations;
using SCMLib.Agent.Operations;
using SCMLib.ServerAnalysis;
using System;

namespace SCMLib.Agent.NamedPipe.Operations
{
	[ApprovedSecureOperation]
	class PullSessionOperation : SimpleLongOperation<PullSessionOperation.SessionInfo, NotRequired>
	{
		public PullSessionOperation(Guid sessionId) : base(sessionId)
		{
		}

		protected override OperationThreadBase<NotRequired> GetImpl()
		{
            PullSessionOperation.Impl impl = new PullSessionOperation.Impl(this);
			return impl;
		}

		[Serializable]
		public class SessionInfo
		{
            public string MonitoringPlanId { get; set; }
            public string ServerName { get; set; }
		}

		private sealed class Impl : SimpleLongOperation<PullSessionOperation.SessionInfo, NotRequired>.OperationThread<PullSessionOperation>
		{
			public Impl(PullSessionOperation operation) : base(operation)
			{
			}

			protected override void ThreadImpl()
			{
				SessionInfo param = this.operation.Param;
				// The ArgumentOutOfRangeException catch must come before the general one. It turns
				// a missing plan into a short message naming the server and plan id, while other
				// errors keep their full exception text.
				try
				{
					SCMLib.Agent.Impl.TaskMonitor.TaskMonitorInstance.PushSession(param.MonitoringPlanId, param.ServerName);
				}
				catch (ArgumentOutOfRangeException)
				{
                    Tracer.TraceInfo("Plan with id " + param.MonitoringPlanId + " for server " + param.ServerName + " was not found");
                    this.OperationResult.Status.Result = ResultType.Failure;
					this.OperationResult.Status.ResultException = "Plan for " + param.ServerName + " not found. Cannot pull data from " + param.MonitoringPlanId;
				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo("Error pulling session data. error: {0}", new object[] { ex });
					this.OperationResult.Status.Result = ResultType.Failure;
					this.OperationResult.Status.ResultException = ex.ToString();
					return;
				}
			}
		}
	}
}
