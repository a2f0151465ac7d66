/*
 * Fans one batch out to several sinks in their enumeration order, checking cancellation before
 * each one. A failing sink does not stop the rest; its exception is collected, and once all sinks
 * have run, every collected failure is thrown together as one AggregateException.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

internal sealed class CompositeChangeHandler : IChangeBatchSink
{
    private readonly System.Threading.CancellationToken _cancellationToken;
    private readonly IEnumerable<IChangeBatchSink> _handlers;

    public CompositeChangeHandler(IEnumerable<IChangeBatchSink> handlers, System.Threading.CancellationToken cancellationToken)
    {
        if (null == handlers)
        {
            throw new ArgumentNullException("handlers");
        }
        _handlers = handlers;
        _cancellationToken = cancellationToken;
    }

    public void SaveChanges(IEnumerable<IACNode> changes)
    {
        var errors = new List<Exception>();
        foreach (var handler in _handlers)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            try
            {
                handler.SaveChanges(changes);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown at once instead of being collected, so the remaining
                // sinks are skipped.
                throw;
            }
            catch (Exception ex)
            {
                errors.Add(ex);
            }
        }

        if (errors.Count > 0)
        {
            throw new AggregateException(errors);
        }
    }
}
