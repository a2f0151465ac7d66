/*
 * Task states with explicit hex codes, declared in an order that differs from their numeric order.
 */
using System.ServiceProcess;

namespace PrivaLio.TaskScheduler
{
    public enum TaskStatus
    {
		Ready = 0x41300,

		/// <summary>
		/// Takes 0x41301, one past Ready, because it has no explicit value.
		/// </summary>
		Running,

		Disabled = 0x41302,

		NotScheduled = 0x41305,

		NoMoreRuns = 0x41304,

		NeverRun = 0x41303,

		Terminated = 0x41306,

		NoTriggers = 0x41307,

		NoTriggerTime = 0x41308,
    }
}
