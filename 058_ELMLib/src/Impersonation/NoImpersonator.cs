using Ellavan.UAVR.Common.Impersonation;

namespace ELMLib.Impersonation
{
    /// <summary>
    /// Runs under the process's own account: SQL logins need no impersonation.
    /// </summary>
    public sealed class NoImpersonator : IImpersonator
    {
        public void Impersonate()
        {
        }

        public void Undo()
        {
        }

        public void Dispose()
        {
        }
    }
}
