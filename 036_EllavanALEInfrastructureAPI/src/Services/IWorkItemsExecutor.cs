using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellavan.ALE.Infrastructure.API.Services
{
    /// <summary>
    /// Represents an interface for executor that's able to do some work concurrently.
    /// </summary>
    public interface IWorkItemsExecutor
    {
        /// <summary>
        /// Executes work items.
        /// </summary>
        /// <typeparam name="T">Type of result value.</typeparam>
        /// <param name="workItems">Collection of functions for execution.</param>
        /// <param name="token">Specified cancellation token.</param>
        /// <returns>Collection of results.</returns>
        IReadOnlyCollection<T> ExecuteWorkItems<T>(IEnumerable<Func<T>> workItems, CancellationToken token);
    }
}
