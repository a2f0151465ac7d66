/*
 * Runs a system command on the storage system. The command name and arguments go into a
 * SystemCommandMessage, and the reply is wrapped in SytemCommandResultMessage. Its CommandResult
 * is returned to the caller.
 */
using System;
using global::FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common;
using global::FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class NaCommandInvoker : BaseWrapper
    {
        internal NaCommandResult InvokeSystemCommand(String command, params String[] arguments)
        {
            SystemCommandMessage msg = new SystemCommandMessage(command, arguments);
            ResultMessage resultMessage = this.Connection.WriteRequest(msg);
            NaCommandResult result = new SytemCommandResultMessage(resultMessage).CommandResult;
            return result;
        }
    }
}
