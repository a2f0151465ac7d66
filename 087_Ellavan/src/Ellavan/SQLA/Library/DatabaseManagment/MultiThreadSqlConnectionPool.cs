/*
 * Hands out opened connections to one server from a bounded set shared across threads. _all
 * records every live connection this pool has created. _queue holds the connections returned open
 * and waiting to be reused. _currentSize counts the ones currently handed out, and all three
 * change only under _syncLock. GetConnection reuses a queued connection before it creates a new
 * one and spins until a slot frees. ReleaseConnection queues open connections and drops broken
 * ones so they can be replaced.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    public class MultiThreadSqlConnectionPool : ISqlConnectionPool, IDisposable
    {

        private readonly IServer _server;
        private readonly object _syncLock = new object();
        /// <summary>
        /// Caps both the connections handed out and the connections created. The constructor
        /// replaces this initial value with maxCount.
        /// </summary>
        private readonly int _maxSize = 10;
        private readonly ConnectionFactory _connectionFactory;
        private readonly Queue<ISqlConnectionWrapper> _queue;
        private readonly HashSet<ISqlConnectionWrapper> _all;
        private int _currentSize;

        public MultiThreadSqlConnectionPool(IServer server, int maxCount, ConnectionFactory connectionFactory)
        {
            if (server == null)  throw new ArgumentNullException("server");
            if (connectionFactory == null) throw new ArgumentNullException("connectionFactory");


            _server = server;            
            _connectionFactory = connectionFactory;
            _maxSize = maxCount;
            _queue = new Queue<ISqlConnectionWrapper>(maxCount);
            _all = new HashSet<ISqlConnectionWrapper>();
        }

        public void Dispose()
        {
            lock (_syncLock)
            {
                foreach (var x in _queue)
                {
                    DisposeConnection(x);
                }
            }
        }

        public ISqlConnectionWrapper GetConnection()
        {
            ISqlConnectionWrapper connection = null;
            while (true)
            {
                lock (_syncLock)
                {
                    // With a cap of 2 and two connections out, _currentSize is 2 and the caller
                    // loops. Once one is released, the queue is not empty and that connection is
                    // reused.
                    if (_currentSize < _maxSize)
                    {
                        if (_queue.Any())
                        {
                            connection = _queue.Dequeue();
                            ++_currentSize;
                            break;
                        }

                        if (_all.Count < _maxSize)
                        {
                            // Creation and Open run while the lock is held, so other callers wait.
                            // If Open throws, the exception leaves the loop and the connection is
                            // never recorded in _all.
                            connection = _connectionFactory.CreateConnection(_server);
                            connection.Open();
                            _all.Add(connection);
                            ++_currentSize;
                            break;
                        }
                    }                    
                }
                
                // Gives up the rest of the time slice and tries again. There is no timeout, so the
                // caller waits until another thread releases a connection.
                Thread.Sleep(0);
            }

            return connection;
        }

        public void ReleaseConnection(ISqlConnectionWrapper connection)
        {
            lock (_syncLock)
            {
                // A connection this pool did not create is only logged, and _currentSize is left
                // unchanged.
                if (!_all.Contains(connection))
                {
                    Logger.TraceInformation("An attempt to release connection which do not belong this thread pool. ConnectionString=" + connection.ConnectionString);
                }
                else
                {
                    // A connection that is no longer open is disposed and dropped from _all. This
                    // lowers _all.Count and lets GetConnection create a replacement.
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        DisposeConnection(connection);
                        _all.Remove(connection);
                    }
                    else
                    {
                        _queue.Enqueue(connection);
                    }

                    --_currentSize;
                }
            }
        }

        /// <summary>
        /// Disposal errors are logged as warnings and swallowed, so Dispose and ReleaseConnection
        /// keep going.
        /// </summary>
        private void DisposeConnection(ISqlConnectionWrapper x)
        {
            try
            {
                x.Dispose();
            }
            catch (Exception ex)
            {
                var msg = string.Format("Ignoring exception caught while disposing a connection. ConnectionString={0} exception={1}", x.ConnectionString, ex);
                Logger.TraceWarning(msg);
            }
        }

    } // class MultiThreadSqlConnectionPool --
}
