/*
 * Two-state task status, Running (0) or Completed (1), returned nullable by ITaskService.
 */
namespace Ellavan.Spa.Services.Interfaces
{
	public enum TaskStatus
	{
		Running,
		Completed
	}
}
