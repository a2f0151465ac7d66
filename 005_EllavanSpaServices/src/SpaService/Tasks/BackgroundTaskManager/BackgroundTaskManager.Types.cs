namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.License;
    using Ellavan.Spa.Common.Core.Tasks;
    using Ellavan.Spa.Common.Core.Health;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Core.Audit;
    using Ellavan.Spa.Core.AuditArchive;
    using Ellavan.Spa.Core.Configurations;
    using System;

    #region internal class EventFileWriterHolder implementation
    /// <summary>
    /// Groups the three event file writers so they can be passed to a task as one object. The
    /// setters are private, so the writers are fixed once the holder is constructed.
    /// </summary>
    internal class EventFileWriterHolder
    {
        /// <summary>
        /// Event content DataSetWriter
        /// </summary>
        private IFileDataSetWriter<Event> _contentDataSetWriter;

        /// <summary>
        /// Security events data set writer
        /// </summary>
        private IFileDataSetWriter<SecurityEvent> _securityDataSetWriter;

        /// <summary>
        /// SharePoint view event writer
        /// </summary>
        private ISharePointEventFileWriter<ViewEvent, CustomSharePointEvent> _viewWriter;

        /// <summary>
        /// The arguments are not checked, so a null writer is stored as null. The assignment order
        /// does not matter because each setter only stores its value.
        /// </summary>
        public EventFileWriterHolder(
            IFileDataSetWriter<Event> contentDataSetWriter, 
            IFileDataSetWriter<SecurityEvent> securityDataSetWriter, 
            ISharePointEventFileWriter<ViewEvent, CustomSharePointEvent> viewWriter)
        {
            this.ViewWriter = viewWriter;
            this.SecurityWriter = securityDataSetWriter;
            this.ContentWriter = contentDataSetWriter;
        }

        public IFileDataSetWriter<Event> ContentWriter
        {
            get
            {
                return this._contentDataSetWriter;
            }

            private set
            {
                this._contentDataSetWriter = value;
            }
        }

        public IFileDataSetWriter<SecurityEvent> SecurityWriter
        {
            get
            {
                return this._securityDataSetWriter;
            }

            private set
            {
                this._securityDataSetWriter = value;
            }
        }

        public ISharePointEventFileWriter<ViewEvent, CustomSharePointEvent> ViewWriter
        {
            get
            {
                return this._viewWriter;
            }

            private set
            {
                this._viewWriter = value;
            }
        }
    }
    #endregion

    #region internal class Parameters implementation
    /// <summary>
    /// A property bag of dependencies for a background task. Every property has a public setter and
    /// no default, so any dependency the caller does not set stays null. Nothing here checks that
    /// the set is complete before use.
    /// </summary>
    internal class Parameters
    {
        /// <summary>
        /// Gets or sets the LicenseManager
        /// </summary>
        /// <value>LicenseManager</value>
        public ILicenseManager LicenseManager { get; set; }

        /// <summary>
        /// Gets or sets managed object configuration
        /// </summary>
        /// <value>IManagedObjectConfiguration</value>
        public IManagedObjectConfiguration ManagedObjectConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the console configuration.
        /// </summary>
        /// <value>The console configuration.</value>
        public IConsoleConfiguration ConsoleConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the cache data manager.
        /// </summary>
        /// <value>The cache data manager.</value>
        public CacheDataManager CacheDataManager { get; set; }

        /// <summary>
        /// Gets or sets the managed object.
        /// </summary>
        /// <value>The managed object.</value>
        public IManagedObject ManagedObject { get; set; }

        /// <summary>
        /// Gets or sets the get item value func.
        /// </summary>
        /// <value>The get item value func.</value>
        public Func<string> GetItemValueFunc { get; set; }

        /// <summary>
        /// Gets or sets the event file DataSetWriter holders
        /// </summary>
        /// <value>The event file DataSetWriter holders</value>
        public EventFileWriterHolder EventWriters { get; set; }

        /// <summary>
        /// Gets or sets the healt provider consumer
        /// </summary>
        /// <value>The healt provider consumer</value>
        /// <remarks>For this reason we inject HealthProviderProxy and not an interface per se, because the interface contains
        /// the LongRunning attribute which does not work well with IoC. See TFS 269254</remarks>
        public HealthProviderProxy HealthProvider { get; set; }

        /// <summary>
        /// Gets or sets the archive manager.
        /// </summary>
        /// <value>The archive manager.</value>
        public AuditArchiveManager AuditArchiveManager { get; set; }

        /// <summary>
        /// Gets or sets the SpaService host item key with which the AuditService could fetch its configuration.
        /// </summary>
        /// <value>The SpaService host item key.</value>
        public HostItemKey ItemKey { get; set; }

        /// <summary>
        /// Gets or sets the SpaService host configuration manager. 
        /// </summary>
        /// <value>The SpaService host configuration manager.</value>
        public HostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager { get; set; }
    }
    #endregion

    /// <summary>
    /// Pairs an in-memory event cache with a file writer for the same event type. EventWriter is a
    /// read-only view of EventFileWriter, so both always return the same instance and replacing
    /// EventFileWriter changes what EventWriter returns.
    /// </summary>
    internal class SharePointEventFileWriter<TEvent, TCustomEvent> : ISharePointEventFileWriter<TEvent, TCustomEvent>, ISharePointEventWriter<TEvent, TCustomEvent>
    {
        /// <summary>
        /// The internal cache holding event in memory.
        /// </summary>
        private IEventCacheManager<TEvent, TCustomEvent> _cache = null;

        /// <summary>
        /// DataSetWriter of events
        /// </summary>
        private IFileDataSetWriter<TEvent> _eventFileWriter = null;

        #region Public methods implementaion
        /// <summary>
        /// Gets the event data set writer.
        /// </summary>
        /// <value>The event data set writer.</value>
        public IDataSetWriter<TEvent> EventWriter
        {
            // Exposes the file writer through the narrower IDataSetWriter interface. Callers that
            // only need to write data sets never see the file-specific members. This returns null
            // until EventFileWriter is assigned.
            get { return this.EventFileWriter; }
        }

        /// <summary>
        /// Gets or sets the data cache
        /// </summary>
        /// <value>The data cache</value>
        public IEventCacheManager<TEvent, TCustomEvent> Cache
        {
            get
            {
                return this._cache;
            }

            set
            {
                this._cache = value;
            }
        }

        /// <summary>
        /// Gets or sets the event file DataSetWriter
        /// </summary>
        /// <value>The event file DataSetWriter</value>
        public IFileDataSetWriter<TEvent> EventFileWriter
        {
            get
            {
                return this._eventFileWriter;
            }

            set
            {
                this._eventFileWriter = value;
            }
        }
        #endregion
    }
}
