/*
 * Declares remote execution install and wait operations that take install options and a wait
 * timeout; waiting can return no exit code.
 */
using System.Security.Principal;
using Ellavan.Spa.Core.Audit;
using Microsoft.Win32.SafeHandles;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Membership;

namespace Ellavan.Spa.Core
{
    public interface IRemExec
    {
        int Install(RemExecInstallOptions options, uint waitTimeout);
        int? WaitForExit(RemExecInstallOptions options, uint waitTimeout);
    }
}
