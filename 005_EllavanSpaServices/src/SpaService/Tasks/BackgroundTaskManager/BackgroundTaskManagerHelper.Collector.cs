using System;
using System.Linq;
using Ellavan.Spa.Common.Collections;
using Task = Ellavan.Spa.Common.Task;

namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
	static partial class BackgroundTaskManagerHelper
	{
		/// <summary>
		/// Waits up to the timeout for the tasks still held, then drops those that have completed.
		/// </summary>
		public static void RunTaskCollector(ReferenceCountWrapperCollection<Task> wrappers, TimeSpan timeout)
		{
			var held = wrappers.GetItems(t => !t.IsCompleted).ToList();
			try
			{
				if (held.Count > 0)
				{
					Task.WaitAll(held.Select(w => w.Get()).ToArray(), timeout);
				}
			}
			finally
			{
				ReferenceCountWrapperExtensions.ReleaseAll(held);
			}
			wrappers.RemoveWhere(t => t.IsCompleted);
		}
	}
}
