using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.Threading;

namespace FSCRLib.SQLiteWrappers
{
    internal partial class ConnectionPool2 : IDisposable
    {
        /// <summary>
        /// Coordinates reader and writer access across threads, apart from poolLock, which guards
        /// only the handler collections.
        /// </summary>
        CustomRwLock rwLock = new CustomRwLock();
        IConnectionProvider connProvider;

        TimeSpan dbLockTimeout;

        public ConnectionPool2(DbConnectionSettings connSet) : this(new DefaultConnectionProvider(connSet)) {}

        public ConnectionPool2(IConnectionProvider connProvider) { this.connProvider = connProvider; }

        /// <summary>
        /// Uses the calling thread's handler, so the transaction lives on that thread's connection.
        /// </summary>
        public TransactionData BeginTransaction()
        {
            this.CheckDisposed();

            return
                new TransactionData(
                    this.AcquireForThread().BeginTransaction());
        }

        /// <summary>
        /// Read from the calling thread's connection, so it reflects only inserts made on that
        /// thread.
        /// </summary>
        public long LastInsertedRow
        { get { this.CheckDisposed(); return AcquireForThread().GetLastInsertRowId(); } }
    }

    internal partial class ConnectionPool2 : IDisposable
    {
        /// <summary>
        /// Guards both pool and inUse. A handler is in at most one of them, and moving it between
        /// them happens under this lock.
        /// </summary>
        private readonly object poolLock = new object();
        List<SqliteTransactionHandler> pool = new List<SqliteTransactionHandler>();
        /// <summary>
        /// Keyed by thread object, so a handler is bound to the thread that first used it until
        /// ReleaseForThread runs on that same thread.
        /// </summary>
        Dictionary<Thread, SqliteTransactionHandler> inUse = new Dictionary<Thread, SqliteTransactionHandler>();

        /// <summary>
        /// Returns the handler already bound to this thread. Otherwise it takes the first free
        /// handler, or creates a new one when none is free. The new connection is opened while
        /// poolLock is held.
        /// </summary>
        private SqliteTransactionHandler AcquireForThread()
        {
            SqliteTransactionHandler thdr = null;
            lock (poolLock)
            {
                if (!inUse.TryGetValue(Thread.CurrentThread, out thdr))
                {
                    if (this.pool.Count > 0)
                    {
                        inUse[Thread.CurrentThread] = this.pool[0];
                        this.pool.RemoveAt(0);
                        thdr = inUse[Thread.CurrentThread];
                    }
                    else
                    {
                        thdr = CreateHandler();
                        inUse[Thread.CurrentThread] = thdr;
                    }
                }
            }
            return thdr;
        }

        /// <summary>
        /// If the handler constructor throws after the connection was created, the connection is
        /// disposed and the exception is rethrown, so no open connection is left unowned.
        /// </summary>
        private SqliteTransactionHandler CreateHandler()
        {
            SQLiteConnection conn = null;
            SqliteTransactionHandler thdr = null;
            try
            {
                conn = connProvider.CreateConnection();
                thdr = new SqliteTransactionHandler(conn);
            }
            catch (Exception)
            {
                if (conn != null)
                    conn.Dispose();
                throw;
            }
            return thdr;
        }

        internal SQLiteCommand GetSqlCommand(string text)
        {
            this.CheckDisposed();
            return AcquireForThread().GetSqlCommand(text);
        }

        /// <summary>
        /// Takes the shared lock with a timeout. The returned LockInfo also controls when the
        /// thread's handler goes back to the pool.
        /// </summary>
        internal LockInfo AcquireReaderLock(TimeSpan timeout)
        {
            this.CheckDisposed();
            CustomRwLockInfo lockForThdr = rwLock.AcquireReaderLock(timeout);
            return new LockInfo(this, lockForThdr);
        }

        internal LockInfo AcquireWriterLock(TimeSpan timeout)
        {
            this.CheckDisposed();
            CustomRwLockInfo lockForThdr = rwLock.AcquireWriterLock(timeout);
            return new LockInfo(this, lockForThdr);
        }

        /// <summary>
        /// Works on Thread.CurrentThread, so it must run on the thread that acquired the handler.
        /// If that thread holds none, nothing happens.
        /// </summary>
        private void ReleaseForThread()
        {
            this.CheckDisposed();
            lock (this.poolLock)
            {
                SqliteTransactionHandler thdr;
                this.inUse.TryGetValue(Thread.CurrentThread, out thdr);
                if (thdr != null)
                {
                    this.pool.Add(thdr);
                    this.inUse.Remove(Thread.CurrentThread);
                }
            }
        }
        
        /// <summary>
        /// Disposes busy handlers as well as free ones, so any thread still using a connection
        /// loses it.
        /// </summary>
        public void Close()
        {
            lock (this.poolLock)
            {
                foreach (SqliteTransactionHandler thdr in inUse.Values)
                    thdr.Dispose();
                inUse.Clear();

                foreach (SqliteTransactionHandler thdr in pool)
                    thdr.Dispose();
                pool.Clear();
            }
        }

        /// <summary>
        /// Pairs a held reader/writer lock with the pool that issued it, so that one release call
        /// undoes both.
        /// </summary>
        internal class LockInfo : ILockInfo
        {
            private ConnectionPool2 owner;
            private CustomRwLockInfo rwLockInfo;

            internal LockInfo(ConnectionPool2 owner, CustomRwLockInfo rwLockInfo)
            {
                this.owner = owner;
                this.rwLockInfo = rwLockInfo;
            }

            public void ReleaseLock()
            {
                // For reader or writer locks, the thread's handler is returned to the pool while
                // the lock is still held, and only then is the lock released.
                if (this.rwLockInfo.LockType == LockType.Reader || this.rwLockInfo.LockType == LockType.Writer)
                    this.owner.ReleaseForThread();
                this.rwLockInfo.ReleaseLock();
            }
        }
    }

    internal partial class ConnectionPool2 : IDisposable
    {
        protected bool isDisposed = false;

        /// <summary>
        /// A second call returns at once, so Close runs only once.
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void CheckDisposed()
        {
            if (isDisposed)
            { throw new ObjectDisposedException(GetType().ToString()); }
        }

        /// <summary>
        /// Takes poolLock before calling Close, which takes it again. That works because Monitor
        /// locks are re-entrant on the same thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this.poolLock)
            {
                if (disposing)
                { this.Close(); }
                isDisposed = true;
            }
        }

        /// <summary>
        /// Owns one connection, its command cache and the current top-level transaction. It is
        /// reached only from the thread it is bound to.
        /// </summary>
        private sealed class SqliteTransactionHandler : IDisposable
        {
            private SQLiteCommandCache commandCache;
            private SQLiteConnection connection;
            private SQLiteTransaction transaction;

            internal SqliteTransactionHandler(SQLiteConnection connection)
            {
                this.connection = connection;
                // Connections from the base provider are already open, so this opens only those a
                // provider returns closed.
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                this.commandCache = new SQLiteCommandCache(connection);
            }

            public long GetLastInsertRowId()
            {
                return this.connection.LastInsertRowId;
            }

            public SQLiteCommand GetSqlCommand(string text)
            {
                // Commands come from the per-connection cache. The meaning of the true argument is
                // set by SQLiteCommandCache.
                return this.commandCache.GetSqlCommand(text, true);
            }

            public ITransaction BeginTransaction()
            {
                // With a top-level transaction already open, a nested call gets a savepoint on the
                // same connection instead of a second transaction.
                if (this.transaction != null)
                    return new SQLiteSavepoint(this.connection);

                this.transaction = this.connection.BeginTransaction();
                // When the wrapper is disposed, its callback clears the field, so the next
                // BeginTransaction starts a real transaction again.
                return new SQLiteTransactionWrapper(this.transaction, new SQLiteTransactionWrapper.DisposeCallback(this.OnTransactionDisposed));
            }

            private void OnTransactionDisposed()
            {
                // Throws if no top-level transaction is recorded for this handler when the
                // callback runs.
                if (this.transaction == null)
                    throw new InvalidOperationException();
                this.transaction = null;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Disposes in order: the cache, then any open transaction, then the connection.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (this.commandCache != null)
                        this.commandCache.Dispose();
                    if (this.transaction != null)
                        this.transaction.Dispose();
                    if (this.connection != null)
                        this.connection.Dispose();
                }
            }
        }
    }

    internal abstract class ConnectionProviderBase : IConnectionProvider
    {
        protected DbConnectionSettings connSet;

        public ConnectionProviderBase(DbConnectionSettings connSet) { this.connSet = connSet; }

        public virtual SQLiteConnection CreateConnection()
        {
            SQLiteConnection conn = new SQLiteConnection(connSet.ConnString);
            conn.Open();
            this.ApplyPragmas(conn, connSet.PragmaList);
            return conn;
        }

        protected virtual void ApplyPragmas(SQLiteConnection conn, IDictionary<string, string> pragmaList)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(conn))
            { 
                foreach (string pragmaName in pragmaList.Keys)
                {
                    cmd.CommandText = string.Format("PRAGMA {0} = {1}", pragmaName, pragmaList[pragmaName]);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
