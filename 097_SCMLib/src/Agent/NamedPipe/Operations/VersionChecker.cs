/*
 * Returns the file version string from Funcs.FileVersion for a request with no input, or Failure
 * with the exception text if reading it throws.
 */
using SCMLib.Agent;
using SCMLib.Agent.NamedPipe.Operations;
using SCMLib.Agent.Operations;
using System;
using SCMLib.Agent.NamedPipe.Operations.Common;

namespace SCMLib.Agent.NamedPipe.Operations
{
    [ApprovedSecureOperation]
    class VersionChecker : QuickOperation<NotRequired, string>
    {
        public VersionChecker(Guid sessionId) : base(sessionId)
        {
        }

        protected override void PerformInternal(NotRequired a)
        {
            try
            {
                // The version is stored before Success is set, so a throw here skips both and goes
                // to the Failure branch.
                this.operationResult.TypedReturnValue = Funcs.FileVersion.FileVersion;
                this.operationResult.Status.Result = ResultType.Success;
            }
            catch (Exception ex)
            {
                this.operationResult.Status.Result = ResultType.Failure;
                this.operationResult.Status.ResultException = ex.ToString();
                return;
            }
        }
    }
}
