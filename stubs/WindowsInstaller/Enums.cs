// Stand-ins for the Windows Installer custom-action types (Microsoft.Deployment.WindowsInstaller):
// the action's result, the attribute that marks an action, and the message kinds and buttons.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        Failure
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public enum InstallMessage
    {
        Error
    }

    public enum MessageButtons
    {
        OK
    }

    public enum MessageIcon
    {
        Warning
    }

    public enum MessageDefaultButton
    {
        Button1
    }
}
