/*
 * Wraps an archive writer and retries its two write calls, while MakeRecordsBulkContainer passes
 * straight through. Each failure is traced, and then TimeoutGetter decides what happens. No
 * getter, or a negative wait, rethrows the original exception; any other value waits that many
 * milliseconds and tries again. The wait goes through the wait policy when one was given,
 * otherwise through the cancellation token, and either can end retrying with an
 * OperationCanceledException.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCore;

namespace Ellavan.Vma.ChangeProcessing
{
  public class AuditArchiveWriterProxy : IAuditArchiveGenericWriter
  {
     private readonly IAuditArchiveGenericWriter _subject;
     private readonly CancellationToken _cancellationToken;
     private Func<int, Exception, int> _timeoutGetter;
     private readonly Ellavan.Spa.Common.Threading.IWaitPolicy _waitPolicy;

    public AuditArchiveWriterProxy(IAuditArchiveGenericWriter subject, CancellationToken cancellationToken)
    {
      _subject = subject ?? throw new ArgumentNullException(nameof(subject));
      _cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Receives the 1-based attempt number and the exception, and returns a wait in milliseconds. A
    /// negative value rethrows. With no getter set, the first failure is rethrown.
    /// </summary>
    /// <summary>
    /// Waits between retries through the wait policy; a wait that is signalled cancels.
    /// </summary>
    public AuditArchiveWriterProxy(IAuditArchiveGenericWriter subject, Ellavan.Spa.Common.Threading.IWaitPolicy waitPolicy)
    {
      _subject = subject ?? throw new ArgumentNullException(nameof(subject));
      _waitPolicy = waitPolicy ?? throw new ArgumentNullException(nameof(waitPolicy));
    }

    public Func<int, Exception, int> TimeoutGetter
    {
      get => _timeoutGetter;
      set => _timeoutGetter = value;
    }

    public string PutOneRecord(IACNode node) =>
      Perform(() => _subject.PutOneRecord(node));

    public void PutRecordsBulk(IACNode containerNode) =>
      Perform(() => _subject.PutRecordsBulk(containerNode));

    /// <summary>
    /// The result is captured in a closure so the same retry loop serves calls that return a value;
    /// if the last attempt throws, that exception propagates instead.
    /// </summary>
    private T Perform<T>(Func<T> func)
    {
      T res = default;
      Perform(() => { res = func(); });
      return res;
    }

    private void Perform(Action action)
    {
      int timeout;
      // Attempts are counted from 1, so the getter receives 1 after the first failure.
      int tryCounter = 0;

      do
      {
        tryCounter++;
        try
        {
          action();
          // Success leaves the loop at once; timeout is only read by the loop condition after a
          // failure has set it.
          break;
        }
        catch (Exception e)
        {
          Trace.TraceError("{0}\n{1}", e.Message, e.StackTrace);

          switch (TimeoutGetter)
          {
            case null:
              // A bare throw rethrows the exception with its original stack trace.
              throw;

            default:
              timeout = TimeoutGetter(tryCounter, e);
              switch (timeout)
              {
                case int value when value < 0:
                  throw;

                default:
                  Trace.TraceInformation("Retrying to execute operation after waiting {0} milliseconds.", timeout);
                  if (_waitPolicy != null)
                  {
                    if (_waitPolicy.Wait(timeout))
                      throw new OperationCanceledException();
                    break;
                  }
                  // In the token-based setup, WaitOne returns early when cancellation is
                  // requested, and the next line then throws. A wait of zero retries immediately.
                  _cancellationToken.WaitHandle.WaitOne(timeout);
                  _cancellationToken.ThrowIfCancellationRequested();
                  break;
              }

              break;
          }
        }
      } while (timeout >= 0);
    }

    public IACNode MakeRecordsBulkContainer() => _subject.MakeRecordsBulkContainer();
  }
}
