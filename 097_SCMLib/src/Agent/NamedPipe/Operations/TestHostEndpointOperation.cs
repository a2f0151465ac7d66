/*
 * Long operation that takes an endpoint string, has the task monitor test it, and returns the
 * test's code and message as a TestHostEndpointResult. The operation itself reports Success
 * whenever the test call returns; the test's outcome is carried only in Code and Message.
 */
using SCMLib.Agent;
using SCMLib.Agent.NamedPipe.Operations;
using SCMLib.Agent.Operations;
using System;


namespace SCMLib.Agent.NamedPipe.Operations
{
	[ApprovedSecureOperation]
	class TestHostEndpointOperation : SimpleLongOperation<string, TestHostEndpointOperation.TestHostEndpointResult>
	{
		public TestHostEndpointOperation(Guid sessionId) : base(sessionId)
		{
		}

		protected override OperationThreadBase<TestHostEndpointOperation.TestHostEndpointResult> GetImpl()
		{
            TestHostEndpointOperation.Impl impl = new TestHostEndpointOperation.Impl(this);
			return impl;
		}

		[Serializable]
		public class TestHostEndpointResult
		{
            public int Code { get; set; }
            public string Message { get; set; }
		}

		private sealed class Impl : SimpleLongOperation<string, TestHostEndpointOperation.TestHostEndpointResult>.OperationThread<TestHostEndpointOperation>
		{
			public Impl(TestHostEndpointOperation operation) : base(operation)
			{
			}

			protected override void ThreadImpl()
			{
                // No exception is caught in this method, so a throwing TestHostEndpoint leaves the
                // status unset here.
                var endpointResult = SCMLib.Agent.Impl.TaskMonitor.TaskMonitorInstance.TestHostEndpoint(this.operation.Param);
                int code = endpointResult.Item1;
                string message = endpointResult.Item2;
                var result = new TestHostEndpointOperation.TestHostEndpointResult()
				{
					Code = code,
					Message = message
				};

				this.OperationResult.TypedReturnValue = result;
				this.OperationResult.Status.Result = ResultType.Success;
			}
		}
	}
}
