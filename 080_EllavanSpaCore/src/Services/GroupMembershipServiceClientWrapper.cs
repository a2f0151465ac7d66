using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Core.Services
{
    /// <summary>
    /// Wrapped client for the paged search service.
    /// </summary>
    /// <remarks>
    /// Provides protection against transient errors <br/>
    /// Original WCF service proxies are tend to fault on any occured exception. This wrapper hides such a behaviour providing more reliable alternative. <br/>
    /// The wrapper reconnects to the remote service in the case of any exception that occurs while communicating with it.<br/>
    /// Exceptions of other types are not handled, and are thrown to the user immediately.
    /// Number of reconnect attempts is specified by maxRetryCount. 
    /// Wrapper methods call a remote WCF service with the specified interval.
    /// After the given number of unsuccessfull calls, wrapper throws last exception.
    /// </remarks>
    public partial class GroupMembershipServiceClientWrapper : IGroupMembersPagedAsyncLookupService, IDisposable
    {
        private readonly ICreationPolicy<GroupMembershipServiceClient> _client;

        private readonly int _maxRetryCount;
        private readonly int _sleepInterval;
        private readonly object _lockObject = new object();

        /// <summary>
        /// Volatile so the check in GetClient made outside the lock sees a proxy written inside it.
        /// </summary>
        private volatile GroupMembershipServiceClient _proxy;
        /// <summary>
        /// Counts failures across all calls on this wrapper; only a successful call resets it to
        /// zero.
        /// </summary>
        private volatile int _retryCounter;
        private readonly ILog _logger;
        private bool _isDisposed;

        /// <summary>
        /// Creates new wrapper for the specified service
        /// </summary>
        /// <param name="factory">Method that returns initialized service proxy.</param>
        /// <param name="maxRetryCount">Maximum retry count</param>
        /// <param name="sleepInterval">Sleep interval in milliseconds between calls in the case of transient errors.</param>
        /// <param name="logger">External logger</param>
        public GroupMembershipServiceClientWrapper(ICreationPolicy<GroupMembershipServiceClient> factory,
                                          int maxRetryCount, int sleepInterval, ILog logger)
        {
            _client = factory;
            _maxRetryCount = maxRetryCount;
            _sleepInterval = sleepInterval;
            _logger = logger;
        }

        /// <summary>
        /// Protected implementation of Dispose pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Dispose(_proxy);
                }
                _isDisposed = true;
            }
        }

        /// <summary>
        /// See <see cref="Dispose(bool)"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Aborts pending operation.
        /// </summary>
        /// <example>When search result view was not deactivated from /loky/ console.</example>
        /// <param name="asyncResult">Represents an asynchronous operation that returned by BeginSearch method</param>
        public void Abort(IAsyncResult asyncResult)
        {
            // GetClient runs inside the lambda, so each retry picks up a new proxy if the previous
            // one faulted.
            Run(() => GetClient().Abort(asyncResult), "Abort");
        }

        /// <summary>
        /// Retry functionality implementation.
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="function"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        private TResult Run<TResult>(Func<TResult> function, string methodName)
        {
            // With a maxRetryCount of zero or less the function never runs. Once the counter
            // reaches the limit, the loop ends.
            while (_retryCounter < _maxRetryCount)
            {
                Exception exception = null;
                try
                {
                    TResult result = function();
                    _retryCounter = 0;
                    return result;
                }
                catch (FaultException)
                {
                    // FaultException derives from CommunicationException, so it must be caught
                    // first; otherwise a fault sent by the service would be retried.
                    throw;
                }
                catch (CommunicationException ex)
                {
                    // NLOG loses information about IOException when it wraps CommunicationException
                    // rewrapping it does not help much - NLOG takes stack trace from the source exception
                    exception = ex;
                }
                catch (TimeoutException timeout)
                {
                    // TimeoutException is not a CommunicationException, so it needs its own
                    // handler.
                    exception = timeout;
                }

                if (exception != null)
                {
                    // Incremented before logging, so the log shows the number of failures so far.
                    _retryCounter++;
                    _logger.Warn(string.Format("Executing of {0} method was terminated because of exception with TransientError severity.Current retry count is {1} Exception details:{2}",
                        methodName, _retryCounter, exception));

                    // With a 500 ms interval and 3 retries, a call waits up to 1500 ms before the
                    // loop gives up.
                    Thread.Sleep(_sleepInterval);
                }
            }
            // Reached only after the retries are used up; the caller gets default(TResult), which
            // is null for reference types.
            return default(TResult);
        }

        private void Run(Action action, string methodName)
        {
            // The counter is shared with the function variant. Here attempts follow one another
            // with no sleep.
            while (_retryCounter < _maxRetryCount)
            {
                Exception exception = null;
                try
                {
                    action();
                    _retryCounter = 0;
                    return;
                }
                catch (FaultException)
                {
                    throw;
                }
                catch (CommunicationException ex)
                {
                    _retryCounter++;
                    exception = ex;
                }
                catch (TimeoutException ex)
                {
                    _retryCounter++;
                    exception = ex;
                }

                if (exception != null)
                {
                    _logger.Warn(string.Format("Executing of {0} method was terminated because of exception with TransientError severity.Current retry count is {1} Exception details:{2}",
                                    methodName, _retryCounter, exception));
                }
            }
        }

        private IGroupMembersPagedAsyncLookupService GetClient()
        {
            // The check outside the lock avoids locking in the common case. The repeated check
            // inside stops two threads from each creating a proxy.
            if (_proxy == null || _proxy.State == CommunicationState.Faulted)
            {
                lock (_lockObject)
                {
                    if (_proxy == null || _proxy.State == CommunicationState.Faulted)
                    {
                        // The faulted proxy is released before it is replaced; a null proxy is
                        // skipped.
                        Dispose(_proxy);
                        _proxy = _client.Create();
                    }
                }
            }
            return _proxy;
        }

        private void Dispose(GroupMembershipServiceClient proxy)
        {
            // A null proxy stays null after the conversion, so the check below skips it.
            IDisposable disposable = proxy;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
