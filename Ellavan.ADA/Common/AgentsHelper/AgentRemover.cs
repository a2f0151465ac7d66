using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace Ellavan.ADA.Common.AgentsHelper
{
    /// <summary>
    /// Removes the agent service of this machine: stops it through the service manager, then
    /// deletes it there.
    /// </summary>
    public class AgentRemover
    {
        public const string AgentServiceName = "ADCRAgent";

        public void PerformAction(string[] args)
        {
            Trace.TraceInformation("Removing the agent service [{0}]", AgentServiceName);
            using (var service = new ServiceController(AgentServiceName))
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                }
            }

            using (Process sc = Process.Start(new ProcessStartInfo("sc.exe", "delete " + AgentServiceName) { UseShellExecute = false, CreateNoWindow = true }))
            {
                sc.WaitForExit();
                if (sc.ExitCode != 0)
                {
                    throw new InvalidOperationException("The service manager did not delete " + AgentServiceName + ": " + sc.ExitCode);
                }
            }
            Trace.TraceInformation("Agent service [{0}] removed", AgentServiceName);
        }
    }
}
