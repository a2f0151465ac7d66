using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace PrivaLio.Synchronization
{
    /// <summary>
    /// Provides a reader/writer lock that is used to synchronize access to a resource. The lock can be
    /// accessed in-process by multiple threads or cross processes by using threads.
    /// When a writer (exclusive) lock is obtained on this resource, new reader locks will block until
    /// the writer is finished.
    /// </summary>
    public class ReaderWriterResourceLock : IDisposable
    {
        #region Interior Variables

        // For our semaphores we use a backing id that is a GUID, followed by a string.
        // The GUID ensures that the synchro primitives are unique across all of Windows, whereas
        // the string identifies the resource being guarded.
        /// <summary>
        /// The identifier of the synchro primitives used for controlling the number of readers.
        /// </summary>
        Guid readersSyncGuid = new Guid("{C847333F-7A65-45AB-9A33-0C311441B085}");
        /// <summary>
        /// The identifier of the synchro primitives used for controlling the number of writers.
        /// </summary>
        Guid writersSyncGuid = new Guid("{8B28139C-C6D0-4523-819A-42AF31618A54}");
        /// <summary>
        /// The name of the resource for which the locks were created.
        /// </summary>
        string resourceName = "default_resource";

        /// <summary>
        /// The maximum number of readers allowed to access the resource simultaneously.
        /// </summary>
        int maxReaders = int.MaxValue;
        /// <summary>
        /// The maximum number of writers allowed to access the resource simultaneously.
        /// </summary>
        readonly int maxWriters = 1;

        /// <summary>
        /// Controls whether the current instance is already disposed.
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// Controls whether the current instance is in the midst of a Reader (shared) lock operation.
        /// </summary>
        bool isRead = false;
        /// <summary>
        /// Controls whether the curred instance is in the midst of a Writer (exclusive) lock operation.
        /// </summary>
        bool isWrite = false;

        /// <summary>
        /// The semaphore that controls the access to the Reader (shared) lock.
        /// </summary>
        Semaphore readersSemaphore;
        /// <summary>
        /// The semaphore that controls the access to the Writer (exclusive) lock.
        /// </summary>
        Semaphore writersSemaphore;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ReaderWriterResourceLock class with a default resource name and a
        /// default maximum count of readers for the shared lock.
        /// </summary>
        public ReaderWriterResourceLock()
        {
            // Instances with the same resource name share the same named semaphores, across
            // processes as well.
            InitSynchroPrimitives();
        }

        /// <summary>
        /// Initializes a new instance of the ReaderWriterResourceLock class with a comprehensible resource name and a
        /// default maximum count of readers for the shared lock.
        /// </summary>
        /// <param name="resourceName">The name of the resource that the locks will guard.</param>
        public ReaderWriterResourceLock(string resourceName)
        {
            // Backslashes are removed because they are not allowed in semaphore names; "a\b"
            // becomes "ab".
            this.resourceName = resourceName.Replace(@"\", string.Empty);
            InitSynchroPrimitives();
        }

        /// <summary>
        /// Initializes a new instance of the ReaderWriterResourceLock class with a default resource name and an arbitrary
        /// maximum count of readers for the shared lock.
        /// </summary>
        /// <param name="maxReaders">The maximum number of readers that are allowed to access the resource.</param>
        public ReaderWriterResourceLock(int maxReaders)
        {
            this.maxReaders = maxReaders;
            InitSynchroPrimitives();
        }

        /// <summary>
        /// Initializes a new instance of the ReaderWriterResourceLock class providing both comprehensible resource name and an arbitrary
        /// maximum count of readers for the shared lock.
        /// </summary>
        /// <param name="resourceName">The name of the resource that the locks will guard.</param>
        /// <param name="maxReaders">The maximum number of readers that are allowed to access the resource.</param>
        public ReaderWriterResourceLock(string resourceName,int maxReaders)
        {
            this.maxReaders = maxReaders;
            this.resourceName = resourceName.Replace(@"\", string.Empty);
            InitSynchroPrimitives();
        }

        // Subroutine for initializing synchro primitives by their name, with respect to the security privileges.
        void InitSynchroPrimitives()
        {
            // Opens the semaphore if another instance created it, otherwise creates it; an
            // existing semaphore keeps its own count, so maxReaders only applies to the creator.
            try
            {
                readersSemaphore = Semaphore.OpenExisting(ReadersSemaphoreId);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                readersSemaphore = new Semaphore(maxReaders,maxReaders,ReadersSemaphoreId);
                // Grants everyone full control so processes under other accounts can open it.
                readersSemaphore.SetAccessControl(GetSemaphoreSecurity());
            }

            try
            {
                writersSemaphore = Semaphore.OpenExisting(WritersSemaphoreId);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                writersSemaphore = new Semaphore(maxWriters,maxWriters,WritersSemaphoreId);
                writersSemaphore.SetAccessControl(GetSemaphoreSecurity());
            }
        }

        #endregion

        #region Accessories

        /// <summary>
        /// Gets the value indicating whether we are in the midst of the Reader (shared) lock operation.
        /// </summary>
        public bool IsReadLock
        {
            get
            {
                return this.isRead;
            }
        }

        /// <summary>
        /// Gets the value indicating whether we are in the midst of the Writer (exclusive) lock operation.
        /// </summary>
        public bool IsWriteLock
        {
            get
            {
                return this.isWrite;
            }
        }

        /// <summary>
        /// Gets the name of the resource that the reader-writer lock was created for.
        /// </summary>
        public string ResourceName
        {
            get
            {
                return this.resourceName;
            }
        }

        /// <summary>
        /// Gets the maximum number of readers allowed to access the resource simultaneously.
        /// </summary>
        public int MaxReaders
        {
            get
            {
                return this.maxReaders;
            }
        }

        /// <summary>
        /// Gets the maximum number of writers allowed to access the resource simultaneously.
        /// </summary>
        public int MaxWriters
        {
            get
            {
                return this.maxWriters;
            }
        }

        /// <summary>
        /// Sets up an identifier of the synchro primitives that are going to coordinate the process of asynchro access to the resource.
        /// </summary>
        /// <returns>An identifier of the synchro-primitives that will operate acid on a specified resource.</returns>
        string ReadersSemaphoreId
        {
            get
            {
                // For resource "db" this gives "Global-db-" followed by the GUID; the part before
                // the first dash is not a "Global\" namespace prefix.
                return string.Format(@"{0}-{1}-{2}", @"Global", this.resourceName, this.readersSyncGuid);
            }
        }

        string WritersSemaphoreId
        {
            get
            {
                return string.Format(@"{0}-{1}-{2}", @"Global", this.resourceName, this.writersSyncGuid);
            }
        }
        #endregion

        #region Semaphore acquirement helpers



        /// <summary>
        /// Sets up neccessary security rules for providing sufficient access to the synchro-primitives
        /// used for guarding the resource.
        /// </summary>
        /// <returns>An object, that provides neccessary security rules for our context.</returns>
        SemaphoreAccessRule GetSemaphoreAccessRule()
        {
            return new SemaphoreAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid,null),
                SemaphoreRights.FullControl,
                AccessControlType.Allow);
        }

        /// <summary>
        /// Creates access rules for synchro primitives to provide them with neccessary degree of security within
        /// our context.
        /// </summary>
        /// <returns>SemaphoreSecurity object, providing neccessary security rules for the Semaphores.</returns>
        SemaphoreSecurity GetSemaphoreSecurity()
        {
            SemaphoreSecurity security = new SemaphoreSecurity();
            security.AddAccessRule(GetSemaphoreAccessRule());
            return security;
        }

        /// <summary>
        /// Sets up an access to the semaphore with respect of the specified counter of available access tokens. If there are tokens available, the
        /// method preserves a token for yourself and immediately releases it.
        /// </summary>
        /// <param name="semaphore">Semaphore instance to try and peek a token from.</param>
        /// <param name="millisecondsTimeout">The amount of time the semaphore method will wait to either gain a token or abort.</param>
        /// <returns>
        /// Returns -1 if no tokens available. Returns the Semaphore token counter from the AFTER the released semaphore.
        /// </returns>
        int ConvertToNoneBlockingSemaphoreOperation(Semaphore semaphore, int millisecondsTimeout)
        {
            // Waits for a token and gives it straight back, returning the count from before the
            // release, or -1 on timeout.
            int result = -1;
            if (semaphore.WaitOne(millisecondsTimeout, false))
                result = semaphore.Release();
            return result;
        }


        /// <summary>
        /// A simple subroutine for unified operations of either TryEnterReadLock or TryEnterWriteLock.
        /// Waits on the semaphore for a token within the specified timeout.
        /// </summary>
        /// <param name="semaphore">Semaphore instance to use for peeking tokens from.</param>
        /// <param name="millisecondsTimeout">
        /// The amount of time the semaphore method will wait to either gain a token or abort.
        /// </param>
        /// <returns>
        /// True if a token was obtained, false otherwise.
        /// </returns>
        bool SemaphoreTimedWaitOne(Semaphore semaphore, int millisecondsTimeout)
        {
            return semaphore.WaitOne(millisecondsTimeout, false);
        }

        #endregion

        #region Reader lock

        delegate bool WaitOneHandler();
        delegate bool TryWaitHandler(Semaphore s, int timeout);

        /// <summary>
        /// Enters a reader (shared) lock on the specified resource. Returns after obtaining a lock.
        /// </summary>
        /// <exception cref="Exception">
        /// Thrown if the current instance is already in the read lock state.
        /// Thrown if the curred instance is already in the write lock state.
        /// </exception>
        public void EnterReadLock()
        {
            // Each instance holds at most one lock at a time; a nested or mixed request throws
            // instead of deadlocking.
            if (isRead)
                throw new Exception( "EnterReadLock: you can't enter reader lock while you are already in one. Use a subsequent TryEnterTimeout instead.");

            if (isWrite)
                throw new Exception("EnterReadLock: you can mix read and write locks in a single session.");

            isRead = true;

            // The reader token is requested on a pool thread while this thread waits for the
            // writer token, so a reader only proceeds while no writer holds it.
            WaitOneHandler caller = readersSemaphore.WaitOne;
            IAsyncResult emit = caller.BeginInvoke(null, null);

            // We don't have a precedence writer lock here, right away then.
            writersSemaphore.WaitOne();
            caller.EndInvoke(emit);

            // The writer token is returned immediately; the reader keeps only its reader token.
            writersSemaphore.Release();
        }

        //Beware: TryEnterReadLock can block!
        /// <summary>
        /// The TryEnterReadLock method attempts to enter a reader (shared) lock on the specified resource, and returns a value that indicates
        /// whether it succeeded.
        /// </summary>
        /// <param name="millisecondsTimeout">A 32-bit signed integer that represents the amount of time to wait for to read lock while writer is present.</param>
        public bool TryEnterReadLock(int millisecondsTimeout)
        {
            if (isRead)
                throw new Exception("EnterReadLock: you can't enter reader lock while you are already in one. Use a subsequent TryEnterTimeout instead.");

            if (isWrite)
                throw new Exception("EnterReadLock: you can mix read and write locks in a single session.");

            // Set before waiting so a concurrent call on this instance is rejected; reset to the
            // result at the end.
            isRead = true;
            bool result = false;

            TryWaitHandler caller = SemaphoreTimedWaitOne;
            IAsyncResult emit = caller.BeginInvoke(readersSemaphore, millisecondsTimeout, null, null);

            if (writersSemaphore.WaitOne(millisecondsTimeout, false))
            {
                Trace.TraceInformation("TryReaderLock: writer semaphore is released, entering reader semaphore...");

                try
                {
                    result = caller.EndInvoke(emit);
                    Trace.TraceInformation("TryReaderLock: asynchro call has returned. The call result is {0}", result);
                }
                finally
                {
                    writersSemaphore.Release();
                }
            }
            else
            {
                Trace.TraceInformation("TryReaderLock: writer semaphore was not released by the specified timeout.");
                // The timed wait on the reader semaphore may still succeed after the writer wait
                // fails; that token is returned so it does not leak.
                if (caller.EndInvoke(emit))
                    readersSemaphore.Release();
            }

            isRead = result;
            return result;
        }

        public bool TryEnterReadLock(TimeSpan timeout)
        {
            return TryEnterReadLock((int)timeout.TotalMilliseconds);
        }

        #endregion

        #region Writer lock

        //Beware: TryEnterWriteLock can block!
        /// <summary>
        /// The TryEnterWriteLock method attempts to enter a writer (exclusive) lock on the specified resource, and returns a value that indicates
        /// whether it succeeded.
        /// </summary>
        /// <param name="millisecondsTimeout">A 32-bit signed integer that represents the amount of time to wait for to write lock while other readers are present.</param>
        /// <returns>"True" if operation is succesfull, "false" otherwise.</returns>
        public bool TryEnterWriteLock(int millisecondsTimeout)
        {
            if (isRead)
                throw new Exception("EnterReadLock: you can't enter reader lock while you are already in one. Use a subsequent TryEnterTimeout instead.");

            if (isWrite)
                throw new Exception("EnterReadLock: you can mix read and write locks in a single session.");

            isWrite = true;
            bool result = false;

            TryWaitHandler caller = SemaphoreTimedWaitOne;
            IAsyncResult emit = caller.BeginInvoke(writersSemaphore, millisecondsTimeout, null, null);

            // Taking one reader token and seeing the release count equal MaxReaders - 1 proves no
            // other reader held a token.
            if (readersSemaphore.WaitOne(millisecondsTimeout, false))
            {
                try
                {
                    result = caller.EndInvoke(emit);
                }
                finally
                {
                    // With maxReaders 5, Release returns 4 only if this was the sole token taken;
                    // this relies on the local maxReaders matching the semaphore's count.
                    bool currentToken = readersSemaphore.Release() == (MaxReaders - 1);

                    // If readers were present, the writer token just obtained is given back.
                    if (!currentToken && result)
                        writersSemaphore.Release();

                    result = result && currentToken;
                }
            }
            else
            {
                if (caller.EndInvoke(emit))
                    writersSemaphore.Release();
            }
            // Well, so our caller is the only writer now.
            isWrite = result;

            // Takes the writer token a second time; with maxWriters 1 this blocks until the token
            // is back.
            if (isWrite)
                writersSemaphore.WaitOne();

            return result;
        }

        public bool TryEnterWriteLock(TimeSpan timeout)
        {
            return TryEnterWriteLock((int)timeout.TotalMilliseconds);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Closes this instance's handles only; the named semaphores persist while any other handle
        /// stays open.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                readersSemaphore.Close();
                writersSemaphore.Close();

                disposed = true;
            }
        }
        #endregion
    }
}
