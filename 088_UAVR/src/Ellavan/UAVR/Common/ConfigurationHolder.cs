/*
 * Holds the current configuration object and tells subscribers when it changes, where a change
 * means the new value's hash differs from the stored hash. The setter compares and stores the hash
 * and value under one mutex, logs non-null arrivals, then raises Changed after leaving the lock.
 * Subscriptions to Changed do not take that mutex; they swap the delegate field atomically
 * instead. A null value counts as an empty hash, so setting null after a configuration with a
 * non-empty hash clears it and notifies subscribers with null.
 */
namespace Ellavan.UAVR.Common
{
    using System;
    using System.Threading;
    using global::UAVR.Common;

    /// <summary>
    /// ConfigurationHolder
    /// </summary>
    public class ConfigurationHolder<T> where T : class, IHashProvider
    {
        #region Private fields
        private readonly object _mutex = new object();
        private readonly ILogger _logger;
        private ConfigurationChangedHandler _configChangedEventHandler;
        private T _configuration;
        private byte[] _hash;

        #endregion

        #region Events

        /// <summary>
        /// Add and remove read the delegate, build the combined or reduced delegate, and publish it
        /// with CompareExchange. If another thread replaced the field in between, the returned
        /// value differs from the one read, and the loop retries with it.
        /// </summary>
        public event ConfigurationChangedHandler Changed
        {
            add
            {
                ConfigurationChangedHandler handler2;
                ConfigurationChangedHandler handler = _configChangedEventHandler;
                do
                {
                    handler2 = handler;
                    ConfigurationChangedHandler handler3 = (ConfigurationChangedHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref _configChangedEventHandler, handler3, handler2);
                }
                while (!object.ReferenceEquals(handler, handler2));
            }
            remove
            {
                ConfigurationChangedHandler handler2;
                ConfigurationChangedHandler handler = _configChangedEventHandler;
                do
                {
                    handler2 = handler;
                    ConfigurationChangedHandler handler3 = (ConfigurationChangedHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref _configChangedEventHandler, handler3, handler2);
                }
                while (!object.ReferenceEquals(handler, handler2));
            }
        }

        public delegate void ConfigurationChangedHandler(T cfg);

        #endregion

        #region Constructors

        public ConfigurationHolder(ILogger logger)
        {
            this._logger = logger;
            // The holder starts with an empty hash, the same value the setter uses for a null
            // configuration.
            this._hash = new byte[0];
        }

        #endregion

        #region Public properties

        public T Configuration
        {
            get { return _configuration; }
            set
            {
                lock (_mutex)
                {
                    // A null value, or a value whose Hash is null, is compared as an empty array.
                    byte[] hash = value?.Hash ?? new byte[0];

                    // Hash takes the same mutex again, which works because Monitor locks are
                    // reentrant.
                    if (Hash == null || !DataUtils.ByteArrayEqual(hash, Hash))
                    {
                        _hash = hash;
                        _configuration = value;

                        if (value != null)
                        {
                            _logger?.Info("New configuration is arrived: {0}", value);
                        } 
                    }
                    else
                    {
                        // If the hash matches, nothing is stored, nothing is logged and no event
                        // is raised.
                        return;
                    }
                }

                // The handler is copied to a local and invoked after the lock is released, so
                // subscribers never run while holding _mutex. The argument may be null.
                ConfigurationChangedHandler handler = _configChangedEventHandler;
                handler?.Invoke(value);
            }
        }

        public byte[] Hash
        {
            get
            {
                lock (_mutex)
                {
                    return _hash;
                }
            }
        }
        
        /// <summary>
        /// Reads the field without taking the mutex.
        /// </summary>
        public bool HasConfiguration => _configuration != null;

        #endregion
    }
}
