/*
 * Holds the configurator's settings and report-subscription data objects, plus two classes that do
 * work. SQLRetensionSettings keeps no retention values of its own. Each read of RetensionEnabled
 * or StoreDays calls DB_Utils.GetRegistryDBSetting with the product, the product code and a value
 * name, and falls back to the public default fields when the value is missing or cannot be read or
 * converted. ScheduleConfigurationSubscription registers one subscription on the schedule settings
 * path and triggers only for later attribute changes to that exact path. The remaining classes are
 * mutable holders; SubscriptionsRoot pairs a set of SubscriptionModel objects with the store
 * service that saves them.
 */
using Ellavan.AuditCore;
using PrivaLio;
using PrivaLio.Controls.Scheduler;
using System;
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// Nothing is cached here, so two reads of the same property can differ if the stored setting
    /// changes between them. Equals and GetHashCode also read through the properties.
    /// </summary>
    public class SQLRetensionSettings
    {

        // Fields
        public bool DefaultRetentionEnabled;
        /// <summary>
        /// Fallback for StoreDays under the same conditions. For example, a missing or unreadable
        /// value yields 5.
        /// </summary>
        public int DefaultStoreDays = 5;
        /// <summary>
        /// These value names are the keys for both the getter and the setter. Changing one through
        /// its property redirects every later read and write to a different stored value.
        /// </summary>
        private string _RetensionEnabledRegName = "EnableSQLRetention";
        private string _StoreDaysRegName = "SQLRetentionPeriod";
        /// <summary>
        /// The product code is the key argument passed to every read and write; _product is passed
        /// alongside it as the first argument to DB_Utils.
        /// </summary>
        private string _productCode;
        private string _product;

        // Constructors
        public SQLRetensionSettings(string productCode, string product)
        {

            // Neither argument is checked; both are passed unchanged to every registry call.
            this._productCode = productCode;
            this._product = product;
        }

        /// <summary>
        /// Compares the effective values as read now, including fallback defaults. Product, product
        /// code and value names are not compared, so settings for two different products are equal
        /// if their values match. One call performs four registry reads.
        /// </summary>
        public override bool Equals(object obj)
        {
            SQLRetensionSettings that;

            if (obj == null)
            {
                return false;
            }
            // The as-cast yields null for any other type, which then returns false instead of
            // throwing.
            that = obj as SQLRetensionSettings;
            if (that == null)
            {
                return false;
            }
            return ((this.RetensionEnabled == that.RetensionEnabled) && (this.StoreDays == that.StoreDays));
        }

        /// <summary>
        /// Typed overload with the same comparison, without the cast.
        /// </summary>
        public bool Equals(SQLRetensionSettings settings)
        {
            if (settings == null)
            {
                return false;
            }
            if ((this.RetensionEnabled == settings.RetensionEnabled) && (this.StoreDays == settings.StoreDays))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// XORs 0 or 1 with the day count. For example, enabled with 5 days gives 1 ^ 5 = 4, and
        /// disabled with 4 days gives 0 ^ 4 = 4. Such collisions are allowed because Equals still
        /// tells the two apart.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.RetensionEnabled ? 1 : 0;
            return (result ^ this.StoreDays);
        }

        // Properties
        public string SQLRetensionEnabledRegName
        {
            get { return this._RetensionEnabledRegName; }
            set { this._RetensionEnabledRegName = value; }
        }

        public string StoreDaysRegName
        {
            get { return this._StoreDaysRegName; }
            set { this._StoreDaysRegName = value; }
        }

        public bool RetensionEnabled
        {
            get
            {
                bool result;
                try
                {
                    // A null result means the setting is absent, so the default is used.
                    object value = this.GetRegistrySetting(this._productCode, this.SQLRetensionEnabledRegName);
                    if (value == null)
                    {
                        result = this.DefaultRetentionEnabled;
                    }
                    else
                    {
                        // Convert.ToBoolean treats a nonzero number as true. A string must be
                        // "True" or "False" (case-insensitive); anything else throws
                        // FormatException, which the catch below turns into the default.
                        result = Convert.ToBoolean(value);
                    }
                }
                catch
                {
                    // Any exception from the read or the conversion yields the default. A failing
                    // store therefore looks the same as an unset value.
                    result = this.DefaultRetentionEnabled;
                }
                return result;
            }
            // Stores 1 for true and 0 for false. Unlike the getter, exceptions from the write are
            // not caught.
            set { this.SetRegistrySetting(this._productCode, this.SQLRetensionEnabledRegName, Convert.ToInt32(value)); }
        }

        public int StoreDays
        {
            get
            {
                int result;
                try
                {
                    object value = this.GetRegistrySetting(this._productCode, this.StoreDaysRegName);
                    if (value == null)
                    {
                        result = this.DefaultStoreDays;
                    }
                    else
                    {
                        // A numeric string such as "7" gives 7. A non-numeric value throws
                        // FormatException, and a value outside the int range throws
                        // OverflowException; both fall to the default.
                        result = Convert.ToInt32(value);
                    }
                }
                catch
                {
                    result = this.DefaultStoreDays;
                }
                return result;
            }
            // No range check is made; zero or negative day counts are written as given.
            set { this.SetRegistrySetting(this._productCode, this.StoreDaysRegName, Convert.ToInt32(value)); }
        }

        // Methods
        private object GetRegistrySetting(string productCode, string name)
        {
            // Combines the instance's product with the code given by the caller; every caller here
            // passes _productCode.
            return PrivaLio.DB_Utils.GetRegistryDBSetting(this._product, productCode, name);
        }

        private void SetRegistrySetting(string productCode, string name, object value)
        {
            PrivaLio.DB_Utils.SetRegistryDBSetting(this._product, productCode, name, value);
        }
    }

    /// <summary>
    /// Supplies the base ConfigurationSubscription with the subscriptions to create and the filter
    /// that decides which modifications fire.
    /// </summary>
    public class ScheduleConfigurationSubscription : ConfigurationSubscription
    {

        // Methods
        protected override IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            // Creates exactly one subscription with a null callback, using the manager returned by
            // ConfigSubscriptionsMgrFactory.GetInstance.
            return new List<IConfigServerSubscription> { SubscriptionFactory(ConfigSubscriptionsMgrFactory.GetInstance(), null) };
        }

        private static IConfigServerSubscription SubscriptionFactory(IConfigSubscriptionsMgr subscriptionsManager, SubscriptionCallback_t callback)
        {
            // Subscribes recursively for add and remove, and for attribute modifications, on the
            // schedule settings path.
            return subscriptionsManager.CreateSubscription
                                                (
                                                    EnumSubscribeOptions.ecsoRecursiveAddRemove
                                                    ,
                                                    EnumNodeModifyContent.enmcAttributesModified
                                                    ,
                                                    ConfigStorePaths.ScheduleSettingsPath, callback
                                                );
        }

        protected override bool Trigger(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification)
        {
            // The initial data delivered when the subscription is set up never triggers, so only
            // later changes count.
            if (bInitialData)
            {
                return false;
            }
            return IsMatchingModification(subscriptionModification.Path, subscriptionModification.ModifyMask);
        }

        private static bool IsMatchingModification(string path, EnumNodeModifyContent modifyMask)
        {
            // The mask is compared by equality, not by bit test, so any other mask value returns
            // false.
            if ((modifyMask == EnumNodeModifyContent.enmcAllChanges) || (modifyMask == EnumNodeModifyContent.enmcAttributesModified))
            {
                // The path is compared ignoring case against the settings node itself.
                // Modifications reported for any other path, such as a node below it, return
                // false.
                return path.Equals(ConfigStorePaths.ScheduleSettingsPath, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }
    }

    /// <summary>
    /// Groups four settings objects, each created empty on construction. The setters accept any
    /// value, including null.
    /// </summary>
    public class Settings
    {

        // Fields
        private RepositorySettings _repositorySettings = new RepositorySettings();
        private SQLReportingSettings _sqlReportingSettings = new SQLReportingSettings();
        private SMTPSettings _smtpSettings = new SMTPSettings();
        private RetentionSettings _retentionSettings = new RetentionSettings();

        // Properties
        public RepositorySettings RepositorySettings
        {
            get { return this._repositorySettings; }
            set { this._repositorySettings = value; }
        }

        public SQLReportingSettings SQLReportingSettings
        {
            get { return this._sqlReportingSettings; }
            set { this._sqlReportingSettings = value; }
        }

        public SMTPSettings SMTPSettings
        {
            get { return this._smtpSettings; }
            set { this._smtpSettings = value; }
        }

        public RetentionSettings RetentionSettings
        {
            get { return this._retentionSettings; }
            set { this._retentionSettings = value; }
        }
    }

    /// <summary>
    /// By default the interval spans the whole DateTime range, so it is unbounded. Nothing checks
    /// that From is not after To.
    /// </summary>
    public class SubscriptionDateTimeInterval
    {

        // Fields
        private DateTime _from = DateTime.MinValue;
        private DateTime _to = DateTime.MaxValue;

        // Properties
        public DateTime From
        {
            get { return this._from; }
            set { this._from = value; }
        }

        public DateTime To
        {
            get { return this._to; }
            set { this._to = value; }
        }
    }

    public class SubscriptionDelivery
    {

        // Fields
        private DeliveryOption _option;
        private string _fileServerPath;

        // Properties
        public DeliveryOption Option
        {
            get { return this._option; }
            set { this._option = value; }
        }

        public string FileServerPath
        {
            get { return this._fileServerPath; }
            set { this._fileServerPath = value; }
        }
    }

    /// <summary>
    /// The wrapped exception must be non-null, since its Message becomes this exception's message
    /// and it is kept as the inner exception.
    /// </summary>
    public class SubscriptionErrorException : Exception
    {

        // Fields
        private string _subscriptionName;

        // Constructors
        public SubscriptionErrorException(Exception exception, string subscriptionName)
          : base(exception.Message, exception)
        {
            this._subscriptionName = subscriptionName;
        }

        // Properties
        public string SubscriptionName
        {
            get { return this._subscriptionName; }
        }
    }

    /// <summary>
    /// Carries the configuration-store modification that raised the event.
    /// </summary>
    public class SubscriptionEventArgs : EventArgs
    {

        // Fields
        private ISubscribeModification _subscribeModification;

        // Constructors
        public SubscriptionEventArgs(ISubscribeModification subscribeModification)
        {
            this._subscribeModification = subscribeModification;
        }

        // Properties
        public ISubscribeModification SubscribeModification
        {
            get { return this._subscribeModification; }
        }
    }

    public class SubscriptionModel
    {

        // Fields
        private IACNode _dataNode;
        private Guid _id;
        private string _name;
        private string _emailSubject;
        /// <summary>
        /// Backing field for AuditedSystemID.
        /// </summary>
        private Guid _siteId;
        private Guid _managedObjectID;
        private string _description;
        private bool _enabled;
        private Guid _reportId;
        private string _reportsFolderPath;
        private string _reportName;
        private string _reportDeliveryFormat;
        private bool _doNotSendEmptyReports;
        /// <summary>
        /// The lists, schedule and delivery start null; the constructor does not create them.
        /// </summary>
        private List<ReportParameter> _reportParameters;
        private List<EmailRecipient> _emailRecipients;
        private SubscriptionSchedule _schedule;
        private SubscriptionDelivery _delivery;
        /// <summary>
        /// DateTimeRange has no setter, so callers change From and To on this single instance.
        /// </summary>
        private readonly SubscriptionDateTimeInterval _dateTimeRangeInterval = new SubscriptionDateTimeInterval();

        // Constructors
        public SubscriptionModel()
        {
            // Every new model gets a fresh Guid. The Id setter lets a loaded model take its stored
            // ID instead.
            this.Id = System.Guid.NewGuid();
        }

        // Properties
        public IACNode DataNode
        {
            get { return this._dataNode; }
            set { this._dataNode = value; }
        }

        public Guid Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string EmailSubject
        {
            get { return this._emailSubject; }
            set { this._emailSubject = value; }
        }

        public Guid AuditedSystemID
        {
            get { return this._siteId; }
            set { this._siteId = value; }
        }

        public Guid ManagedObjectID
        {
            get { return this._managedObjectID; }
            set { this._managedObjectID = value; }
        }

        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        public bool Enabled
        {
            get { return this._enabled; }
            set { this._enabled = value; }
        }

        public Guid ReportId
        {
            get { return this._reportId; }
            set { this._reportId = value; }
        }

        public string ReportsFolderPath
        {
            get { return this._reportsFolderPath; }
            set { this._reportsFolderPath = value; }
        }

        public string ReportName
        {
            get { return this._reportName; }
            set { this._reportName = value; }
        }

        public string ReportDeliveryFormat
        {
            get { return this._reportDeliveryFormat; }
            set { this._reportDeliveryFormat = value; }
        }

        public bool DoNotSendEmptyReports
        {
            get { return this._doNotSendEmptyReports; }
            set { this._doNotSendEmptyReports = value; }
        }

        public List<ReportParameter> ReportParameters
        {
            get { return this._reportParameters; }
            set { this._reportParameters = value; }
        }

        public List<EmailRecipient> EmailRecipients
        {
            get { return this._emailRecipients; }
            set { this._emailRecipients = value; }
        }

        public SubscriptionSchedule Schedule
        {
            get { return this._schedule; }
            set { this._schedule = value; }
        }

        public SubscriptionDelivery Delivery
        {
            get { return this._delivery; }
            set { this._delivery = value; }
        }

        public SubscriptionDateTimeInterval DateTimeRange
        {
            get { return this._dateTimeRangeInterval; }
        }
    }

    public class SubscriptionSchedule
    {

        // Fields
        private ScheduleInfo _scheduleInfo;

        // Constructors
        public SubscriptionSchedule()
        {
            // Creates a ScheduleInfo up front, so a new schedule's ScheduleInfo is not null.
            this.ScheduleInfo = new ScheduleInfo();
        }

        // Properties
        public ScheduleInfo ScheduleInfo
        {
            get { return this._scheduleInfo; }
            set { this._scheduleInfo = value; }
        }
    }

    public class SubscriptionsRoot
    {

        // Fields
        private IEnumerable<SubscriptionModel> _subscriptions;
        private ISubscriptionsCsStoreService _subscriptionsCsStoreService;

        // Constructors
        public SubscriptionsRoot(ISubscriptionsCsStoreService subscriptionsCsStoreService, IEnumerable<SubscriptionModel> subscriptions)
        {
            this.SubscriptionsCsStoreService = subscriptionsCsStoreService;
            // The sequence is kept by reference. A lazy sequence is re-evaluated each time
            // Subscriptions is enumerated.
            this.setSubscriptions(subscriptions);
        }

        public SubscriptionsRoot(ISubscriptionsCsStoreService subscriptionsCsStoreService, SubscriptionModel subscription)
        {
            this.SubscriptionsCsStoreService = subscriptionsCsStoreService;
            // Wraps the single model in a one-element list, so Subscriptions has the same shape
            // for both constructors.
            this.setSubscriptions(new List<SubscriptionModel>(1) { subscription });
        }

        // Methods
        public void Save(SubscriptionModel subscription)
        {
            // Delegates to the store service. The model is not checked against Subscriptions, so
            // any model can be saved.
            this.SubscriptionsCsStoreService.Save(subscription);
        }

        // Properties
        public IEnumerable<SubscriptionModel> Subscriptions
        {
            get { return this._subscriptions; }
        }

        private void setSubscriptions(IEnumerable<SubscriptionModel> value)
        {
            this._subscriptions = value;
        }

        public ISubscriptionsCsStoreService SubscriptionsCsStoreService
        {
            get { return this._subscriptionsCsStoreService; }
            // The setter is private, so the service is fixed once the constructor has run.
            private set { this._subscriptionsCsStoreService = value; }
        }
    }

    public class UsageStatistics
    {

        // Fields
        private bool _enabled;

        // Properties
        public bool Enabled
        {
            get { return this._enabled; }
            set { this._enabled = value; }
        }
    }
}
