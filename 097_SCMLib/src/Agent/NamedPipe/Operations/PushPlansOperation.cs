/*
 * Hands the plan configs and force info from a ConfigForceInfo to the task monitor. It reports
 * Failure if the push throws, or if forced plans were sent while the agent is in low disk space
 * mode.
 */
using SCMLib.Agent;
using SCMLib.Agent.NamedPipe.Operations;
using SCMLib.Agent.Operations;
using System;

namespace SCMLib.Agent.NamedPipe.Operations
{
	[ApprovedSecureOperation]
	class PushPlansOperation : QuickOperation<ConfigForceInfo, NotRequired>
	{
		public PushPlansOperation(Guid sessionId) : base(sessionId)
		{
		}

		protected override void PerformInternal(ConfigForceInfo a)
		{
			try
			{
				Agent.Impl.TaskMonitor.TaskMonitorInstance.PushForcePlans(a.PlanConfigList, a.PlanForceInfoList);
                // This check runs after PushForcePlans, so the plans are already pushed when it
                // fails the result. An empty force list never triggers it.
                if (a.PlanForceInfoList.Count > 0 && AgentConfigurator.Instance.LowDiskSpaceMode)
                    throw new DiskSpaceLimitsException();
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("Error setting plan details. error: {0}", new object[] { ex });
				this.operationResult.Status.Result = ResultType.Failure;
				this.operationResult.Status.ResultException = ex.ToString();
				return;
			}
			this.operationResult.Status.Result = ResultType.Success;
		}
	}
}
