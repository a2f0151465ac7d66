/*
 * Collects user accounts for nodes handed in through OnNewNode: the caller's thread queues each
 * node together with its error listener, and a background loop in ThreadRun dequeues one node at a
 * time and passes it to UsersCollector.CollectAccounts. The queue and the node-to-listener map are
 * shared between those two threads and guarded by one lock on the queue. The collected table can
 * be sized or written to a file through the collector. WriteErrorHandler wraps an output conveyer
 * so that exceptions from Write and Flush go to an exception listener instead of the caller.
 */
using FSCRLib.Streams.Readers;
using System;
using System.Collections.Generic;
using System.Threading;
using FSCRLib.ServerSessions;
using FSCRLib.StaticReports;
using FSCRLib.ServerAnalysis;
using FSCRLib.Properties;

namespace FSCRLib.Impl
{
    //collects user accounts of queued nodes in a background thread
    internal class UserProcessor : ThreadWrapper, INodeListener
    {
        /// <summary>
        /// Shared between OnNewNode (producer) and ThreadRun (consumer); every access to it is made
        /// while holding a lock on this queue.
        /// </summary>
        private Queue<BaseNode> nodes = new Queue<BaseNode>();
        /// <summary>
        /// Holds the listener each node was queued with; a node queued twice keeps only the later
        /// listener, and nothing in this class removes entries.
        /// </summary>
        private IDictionary<BaseNode, IErrorListener> n2e = new Dictionary<BaseNode, IErrorListener>();
        private UsersCollector uc;
        private IErrorListener errorListener;

        internal UserProcessor(INodeServerTypeProvider ncf, IErrorListener e)
        {
            errorListener = e;
            IsBackground = true;
            uc = new UsersCollector(ncf);
        }

        protected override void ThreadRun()
        {
            try
            {
                while (true) 
                {
                    BaseNode n = null;
                    string name = null;
                    lock (nodes)
                    {
                        // The stop flag is checked only when the queue is empty, so nodes already
                        // queued are all processed before the loop exits.
                        if (nodes.Count > 0)
                        {
                            n = nodes.Dequeue();
                            name = n.ServerData.ServerName;
                        }
                        else
                        {
                            if(IsStopRequested)
                                break;
                            // Joining the current thread with a timeout works as a 100 ms sleep
                            // while idle.
                            Thread.CurrentThread.Join(100); //wait
                            continue;
                        }
                    }

                    try
                    {
                        // Runs outside the lock, so producers can keep queuing while accounts of
                        // this node are collected.
                        uc.CollectAccounts(n, n2e[n]);
                    }
                    catch (Exception err)
                    {
                        // A failure for one node is traced and reported as a warning under that
                        // server's name, and the loop goes on to the next node.
                        string msg = "User processor not succeeded with {0}. {1}";
                        Tracer.TraceFormatInfo(msg, name, err);                        
                        errorListener.Add(new Error(SeverityLevel.Warning, name, 
                            Funcs.CurrentCultureFormatter(msg, name, err.Message)));
                    }
                    // Pauses 100 ms between consecutive nodes even when more are queued.
                    Thread.CurrentThread.Join(100);
                }
            }
            catch (Exception e)
            {
                // Reached only when something outside the per-node try throws; the thread then
                // ends and the warning is filed under the local machine name.
                string msg = "Exception in thread {0}";
                Tracer.TraceFormatInfo(msg, e);
                errorListener.Add(new Error(SeverityLevel.Warning, Funcs.MachineName,
                    Funcs.CurrentCultureFormatter(msg, e.Message)));
            }                                 
        }

        public int AccountTableSize
        {
            get { return this.uc.AccountTable.Count;  }
        }

        public void WriteUsersToFile(string p)
        {
            FSCRLib.StaticReports.AccountTableIo.WriteAccountTable(uc.AccountTable, p);
        }

        #region INodeListener Members

        public void OnNewNode(BaseNode n, IErrorListener e)
        {
            // Queue entry and listener are added under the same lock, so the consumer never
            // dequeues a node whose listener is not yet stored.
            lock (nodes)
            {
                nodes.Enqueue(n);
                n2e[n] = e;
            }
        }
        #endregion
    }

    #region error handling

    /// <summary>
    /// Decorator that forwards every call to the wrapped conveyer and swallows its exceptions after
    /// passing them to the exception listener, so callers never see a write or flush fail.
    /// </summary>
    internal class WriteErrorHandler<T> : Streams.Util.IOutputConveyer<T>
    {
        private ServerAnalysis.IExceptionListener exceptionListener;
        private Streams.Util.IOutputConveyer<T> decoree;
        public WriteErrorHandler(Streams.Util.IOutputConveyer<T> d, ServerAnalysis.IExceptionListener el)
        {
            decoree = d;
            exceptionListener = el;
        }

        public void Write(T t)
        {
            Exception ex = null;
            try
            {
                decoree.Write(t);
            }
            catch (Exception e)
            {
                // The exception is reported and not rethrown; the item that failed is not retried.
                ex = e;
                exceptionListener.OnError(ex);
            }
        }

        public void Flush()
        {
            Exception ex = null;
            try
            {
                decoree.Flush();
            }
            catch (Exception e)
            {
                ex = e;
                exceptionListener.OnError(ex);
            }
        }
    }

    #endregion

}
