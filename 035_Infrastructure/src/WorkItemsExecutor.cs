/*
 * Runs each work item as a long-running task, on the default scheduler when FastExamine is set and
 * otherwise on a new SequentialTaskScheduler. It blocks until all tasks end and returns their
 * results in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.ALE.Infrastructure;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;

internal sealed class WorkItemsExecutor : IWorkItemsExecutor
{
	private readonly ISettings m_settings;
	public WorkItemsExecutor(ISettings settings)
	{
		m_settings = settings;
	}
	public IReadOnlyCollection<T> ExecuteWorkItems<T>(IEnumerable<Func<T>> workItems, CancellationToken cancellation)
	{
		var taskScheduler = m_settings.FastExamine ? TaskScheduler.Default : new SequentialTaskScheduler();
		var tasks = workItems.Select(workItem => Task<T>.Factory.StartNew(workItem, cancellation, TaskCreationOptions.LongRunning, taskScheduler)).ToArray();
		var whenAll = Task.WhenAll(tasks);
		try
		{
			whenAll.Wait();
		}
		catch (AggregateException e)
		{
			// Cancellation surfaces as the caller token's OperationCanceledException, if that
			// token was cancelled.
			if (whenAll.IsCanceled)
			{
				cancellation.ThrowIfCancellationRequested();
			}
			// One failure, or several sharing one message, is rethrown unwrapped; otherwise the
			// whole AggregateException propagates.
			if (e.InnerExceptions.Count == 1 || e.InnerExceptions.Select(inner => inner.Message).Distinct().Count() == 1)
			{
				throw e.InnerExceptions[0];
			}
			throw;
		}
		var result = whenAll.Result;
		foreach (var t in tasks)
		{
			t.Dispose();
		}
		return result;
	}
}
