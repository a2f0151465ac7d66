/*
 * Processes one batch of changed nodes through a ChangeProcessor, then retries buffers left from
 * earlier runs, and reports problems through four callback lists. SaveChanges buffers the batch
 * under the session time, raises the finished callbacks and stores that buffer. It then flushes
 * the remaining unprocessed buffers, newest first, and raises the failed callbacks if any of them
 * hit a non-warning error. Apart from cancellation, processing failures are handed to the
 * callbacks rather than thrown. The Add and Remove methods update the callback fields with a
 * compare-and-swap loop, so concurrent calls do not lose each other's changes.
 */
using Ellavan.AuditCore;
using Ellavan.Vma.ChangeProcessing;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using CommonWarningException = ELMLib.CommonWarningException;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal sealed class SnapshotChangeHandler : IChangeBatchSink
{
    private readonly DateTime _sessionTime;
    private readonly TaskDescriptor _configuration;
    private readonly IHealthDataProvider _healthDataProvider;
    private readonly CancellationToken _cancellationToken;
    private readonly AuditArchiveConfiguration _archiveConfiguration;
    /// <summary>
    /// Multicast callback lists, null until a handler is added; they are invoked with ?. so an
    /// empty list is skipped.
    /// </summary>
    private Action _failed;
    private Action _finished;
    private Action<Exception> _error;
    private Action<CommonWarningException> _warning;


    public SnapshotChangeHandler(TaskDescriptor configuration, DateTime sessionTime, AuditArchiveConfiguration archiveConfiguration, IHealthDataProvider healthDataProvider, CancellationToken cancellationToken)
    {
        if (null == configuration)
        {
            throw new ArgumentNullException(nameof(configuration));
        }
        _sessionTime = sessionTime;
        _healthDataProvider = healthDataProvider;
        _cancellationToken = cancellationToken;
        _configuration = configuration;
        _archiveConfiguration = archiveConfiguration;
    }

    /// <summary>
    /// Delegate.Combine builds a new delegate from the value that was read, and CompareExchange
    /// installs it only if the field still holds that value; otherwise the loop retries with the
    /// value another thread wrote. Adding to a null field yields the handler alone.
    /// </summary>
    public void AddFailedHandler(Action handler)
    {
        Action orig;
        Action expected;
        Action handlerComb;
        orig = _failed;
        do
        {
            expected = orig;
            handlerComb = (Action)Delegate.Combine(expected, handler);
            orig = Interlocked.CompareExchange(ref _failed, handlerComb, expected);
        } while (!ReferenceEquals(orig, expected));
    }

    /// <summary>
    /// Same loop with Delegate.Remove, which drops the last occurrence of the handler; removing the
    /// only handler leaves the field null, and removing an absent handler leaves it unchanged.
    /// </summary>
    public void RemoveFailedHandler(Action handler)
    {
        Action orig;
        Action expected;
        Action handlerRemove;
        orig = _failed;
        do
        {
            expected = orig;
            handlerRemove = (Action)Delegate.Remove(expected, handler);
            orig = Interlocked.CompareExchange(ref _failed, handlerRemove, expected);
        } while (!ReferenceEquals(orig, expected));
    }

    public void AddFinishedHandler(Action handler)
    {
        Action orig;
        Action expected;
        Action handlerComb;
        orig = _finished;
        do
        {
            expected = orig;
            handlerComb = (Action)Delegate.Combine(expected, handler);
            orig = Interlocked.CompareExchange(ref _finished, handlerComb, expected);
        } while (!ReferenceEquals(orig, expected));
    }

    public void RemoveFinishedHandler(Action handler)
    {
        Action orig;
        Action expected;
        Action handlerRemove;
        orig = _finished;
        do
        {
            expected = orig;
            handlerRemove = (Action)Delegate.Remove(expected, handler);
            orig = Interlocked.CompareExchange(ref _finished, handlerRemove, expected);
        } while (!ReferenceEquals(orig, expected));
    }

    public void AddErrorHandler(Action<Exception> handler)
    {
        Action<Exception> orig = _error;
        Action<Exception> expected;
        Action<Exception> handlerComb;
        do
        {
            expected = orig;
            handlerComb = (Action<Exception>)Delegate.Combine(expected, handler);
            orig = Interlocked.CompareExchange(ref _error, handlerComb, expected);
        } while (!ReferenceEquals(orig, expected));
    }

    public void RemoveErrorHandler(Action<Exception> handler)
    {
        Action<Exception> orig = _error;
        Action<Exception> expected;
        Action<Exception> handlerRemove;
        do
        {
            expected = orig;
            handlerRemove = (Action<Exception>)Delegate.Remove(expected, handler);
            orig = Interlocked.CompareExchange(ref _error, handlerRemove, expected);
        } while (!ReferenceEquals(orig, expected));
    }

    public void AddWarningHandler(Action<CommonWarningException> handler)
    {
        Action<CommonWarningException> orig = _warning;
        Action<CommonWarningException> expected;
        Action<CommonWarningException> handlerComb;
        do
        {
            expected = orig;
            handlerComb = (Action<CommonWarningException>)Delegate.Combine(expected, handler);
            orig = Interlocked.CompareExchange(ref _warning, handlerComb, expected);
        } while (!ReferenceEquals(orig, expected));
    }

    public void RemoveWarningHandler(Action<CommonWarningException> handler)
    {
        Action<CommonWarningException> orig = _warning;
        Action<CommonWarningException> expected;
        Action<CommonWarningException> handlerRemove;
        do
        {
            expected = orig;
            handlerRemove = (Action<CommonWarningException>)Delegate.Remove(expected, handler);
            orig = Interlocked.CompareExchange(ref _warning, handlerRemove, expected);
        } while (!ReferenceEquals(orig, expected));
    }

    /// <summary>
    /// The batch is written to the buffer before the finished callbacks run, and it is stored from
    /// the buffer only afterwards; a null or empty batch just raises finished. Older buffers are
    /// flushed in both cases.
    /// </summary>
    public void SaveChanges(IEnumerable<IACNode> processedChanges)
    {
        try
        {
            // The processor's working folder is SavePath combined with FolderName, and FolderName
            // is also passed on its own.
            var processor = new ChangeProcessor(System.IO.Path.Combine(_configuration.SavePath, _configuration.FolderName), CollectorConfigStorePaths.AcNodesBufferName, _configuration.FolderName, _archiveConfiguration, new BufferErrorHandler(), _healthDataProvider, _cancellationToken);

            if (null != processedChanges && processedChanges.Any())
            {
                processor.StoreToBuffer(processedChanges, _sessionTime, _configuration.ServerName);
                this.RaiseFinished();
                processor.StoreFromBuffer(_sessionTime, _configuration.ServerName, _configuration.ManagedObjectGuid, _configuration.CollectorGuid);
            }
            else
            {
                this.RaiseFinished();
            }

            // A false result means at least one older buffer failed with a non-warning error,
            // which is signalled once through the failed callbacks.
            if (!FlushEventsQueue(processor))
            {
                _failed?.Invoke();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the caller stops; warnings and other exceptions go to
            // their callbacks and are not rethrown.
            throw;
        }
        catch (CommonWarningException ex)
        {
            _warning?.Invoke(ex);
        }
        catch (Exception ex)
        {
            _error?.Invoke(ex);
        }
    }

    /// <summary>
    /// Returns true unless some buffer's time could not be read or its store failed with a
    /// non-warning exception. Each buffer is handled on its own, so one failure does not stop the
    /// rest.
    /// </summary>
    private bool FlushEventsQueue(ChangeProcessorBase processor)
    {
        var result = true;
        var files = new List<DateTime>();
        foreach (var bufferFile in processor.GetUnprocessedBuffers())
        {
            try
            {
                // A CommonWarningException here only leaves that buffer out of the list and keeps
                // the result true.
                files.Add(ChangeProcessorBase.GetSnapshotTime(bufferFile));
            }
            catch (CommonWarningException ex)
            {
                _warning?.Invoke(ex);
            }
            catch (Exception ex)
            {
                _error?.Invoke(ex);
                result = false;
            }
        }

        // Negating CompareTo sorts newest first: the times 10:00, 12:00 and 11:00 become 12:00,
        // 11:00, 10:00.
        files.Sort((x, y) => -x.CompareTo(y));

        foreach (var snapshotTime in files)
        {
            try
            {
                processor.StoreFromBuffer(snapshotTime, _configuration.ServerName, _configuration.ManagedObjectGuid, _configuration.CollectorGuid);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (CommonWarningException ex)
            {
                _warning?.Invoke(ex);
            }
            catch (Exception ex)
            {
                _error?.Invoke(ex);
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Exceptions from the finished callbacks are routed to the warning or error callbacks, so
    /// SaveChanges still goes on to store the buffer; cancellation is rethrown.
    /// </summary>
    private void RaiseFinished()
    {
        try
        {
            _finished?.Invoke();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (CommonWarningException ex)
        {
            _warning?.Invoke(ex);
        }
        catch (Exception ex)
        {
            _error?.Invoke(ex);
        }
    }
}
