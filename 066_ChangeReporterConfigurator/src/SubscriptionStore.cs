/*
 * Loads report subscriptions from configuration-server nodes into SubscriptionModel objects and
 * writes their last-run time back. Both read methods pass the root to the node handler and then
 * build each model from the child node's attributes and from its sub-nodes for parameters, email
 * recipients, schedule and delivery. A failure in one subscription is caught and added to the
 * caller's readErrors list, and the read goes on. After parsing, the value of a schedule parameter
 * is replaced by the id found under the devices node. Reading a schedule that has no start time
 * writes one, and Save sets the last-run attribute before storing the subscription node.
 */
using global::Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed class SubscriptionStore : ISubscriptionsCsStoreService
{
    /// <summary>
    /// Names of report parameters whose first value is a schedule name; ReplaceScheduleNameByGuid
    /// matches them case-insensitively.
    /// </summary>
    private static readonly string[] ForceParameters = new string[] { ResourceLookup.lu(-1910861931), ResourceLookup.lu(-1910862226) };

    /// <summary>
    /// Attribute on a schedule node that holds the id that replaces the schedule name.
    /// </summary>
    private static readonly string ScheduleIdAttribute = ResourceLookup.lu(-1910857754);

    private readonly INodeHandler nodeHandler;

    private readonly IExpressionInvoker expressionInvoker;

    private readonly IACNode csRoot;

    private readonly IConfigServer configServer;

    public SubscriptionStore(
        INodeHandler nodeHandler,
        IExpressionInvoker expressionInvoker,
        IACNode csRoot,
        IConfigServer configServer)
    {
        this.nodeHandler = nodeHandler;
        this.expressionInvoker = expressionInvoker;
        this.csRoot = csRoot;
        this.configServer = configServer;
    }

    public SubscriptionsRoot ReadSubscription(Guid id, IACNode root, IACNode devicesNode, IList<SubscriptionErrorException> readErrors)
    {
        var subscriptions = new List<SubscriptionModel>();

        if (root != null)
        {
            // Runs before the children are read, in the same order as in ReadSubscriptions.
            this.nodeHandler.Handle(root);

            // The "B" format gives the braced form, e.g. {01234567-89ab-cdef-0123-456789abcdef},
            // which is how child nodes are keyed here.
            var subscriptionGuidKey = id.ToString("B");

            // If there is no child with this key, the error is traced and a KeyNotFoundException
            // is added to readErrors, and the returned root then holds no subscriptions.
            if (root.GetChildrenDict().TryGetValue(subscriptionGuidKey, out var subscriptionNode))
            {
                subscriptions.Add(this.ReadSubscription(subscriptionNode, devicesNode, readErrors));
            }
            else
            {
                Trace.TraceError("Subscription node not found for the subscription: " + subscriptionGuidKey);
                readErrors.Add(new SubscriptionErrorException(
                         new KeyNotFoundException(),
                         subscriptionGuidKey));
            }
        }

        return new SubscriptionsRoot(this, subscriptions);
    }

    /// <summary>
    /// Reads every subscription under the root the same way; a null root gives an empty
    /// SubscriptionsRoot, and a subscription that fails to read is recorded in readErrors and left
    /// out while the rest load.
    /// </summary>
    public SubscriptionsRoot ReadSubscriptions(IACNode root, IACNode devicesNode, IList<SubscriptionErrorException> readErrors)
    {
        var subscriptions = new List<SubscriptionModel>();

        if (root != null)
        {
            this.nodeHandler.Handle(root);

            foreach (var subscriptionNode in root.GetChildrenDict().Values)
            {
                var subscription = this.ReadSubscription(subscriptionNode, devicesNode, readErrors);
                if (subscription != null)
                {
                    subscriptions.Add(subscription);
                }
            }
        }

        return new SubscriptionsRoot(this, subscriptions);
    }

    public void Save(SubscriptionModel model)
    {
        // The attribute is set on the schedule child before the subscription node is stored, so
        // the store includes the new last-run time.
        this.UpdateLastRunTime(model);
        this.configServer.Store(model.DataNode, EnumStoreMode.esmUpdate);
    }

    private void ReplaceScheduleNameByGuid(IEnumerable<ReportParameter> reportParameters, IACNode devicesNode)
    {
        // Only the first matching parameter, and only its first value, is considered.
        var scheduleParameter = reportParameters.FirstOrDefault(r => ForceParameters.Contains(r.Name, StringComparer.OrdinalIgnoreCase));
        if (scheduleParameter != null && scheduleParameter.Values != null && scheduleParameter.Values.Count > 0)
        {
            // Values[0] is used as the child key under devicesNode; if there is no such child, the
            // value is left unchanged.
            devicesNode.ChildrenDict.TryGetValue(scheduleParameter.Values[0], out IACNode scheduleNode);

            if (scheduleNode != null)
            {
                // An empty or missing id also leaves the schedule name in place.
                string id = scheduleNode.GetAttributeString(ScheduleIdAttribute, string.Empty);
                if (!string.IsNullOrEmpty(id))
                {
                    scheduleParameter.Values[0] = id;
                }
            }
        }
    }

    private SubscriptionModel ReadSubscription(IACNode node, IACNode devicesNode, IList<SubscriptionErrorException> readErrors)
    {
        SubscriptionModel result = null;

        try
        {
            // Any throw in this initializer, such as a node name that is not a GUID or an unknown
            // schedule type, leaves result null, so null is returned after the error is recorded.
            result = new SubscriptionModel
            {
                Name = node.GetAttributeString(ConfigStorePaths.SubscriptionNameAttribute),
                EmailSubject = node.GetAttributeString(ConfigStorePaths.SubscriptionEmailSubjectAttribute, string.Empty),
                DataNode = node,
                Id = new Guid(node.GetName()),
                Enabled = node.GetAttributeBool(ConfigStorePaths.SubscriptionEnabledAttribute),
                ReportId = node.GetAttributeGuid(ConfigStorePaths.SubscriptionReportIDAttribute),
                ReportDeliveryFormat = node.GetAttributeString(ConfigStorePaths.SubscriptionReportDeliveryFormatAttribute),
                DoNotSendEmptyReports = node.GetAttributeBool(ConfigStorePaths.SubscriptionDoNotSendEmptyReportsAttribute),
                ReportParameters = this.ReadParameters(node.GetChildByName(ConfigStorePaths.SubscriptionReportParametersRootName)).ToList(),
                EmailRecipients = this.ReadEmailRecipients(node.GetChildByName(ConfigStorePaths.SubscriptionEmailRecipientsRootName)).ToList(),
                Schedule = this.ReadSchedule(node.GetChildByName(ConfigStorePaths.SubscriptionScheduleRootName)),
                Delivery = this.ReadDelivery(node.GetChildByName(ConfigStorePaths.SubscriptionDeliveryRootName))
            };

            // Runs inside the try, so its failures are also recorded in readErrors.
            this.ReplaceScheduleNameByGuid(result.ReportParameters, devicesNode);
        }
        catch (Exception ex)
        {
            string name;
            // result is non-null here only when the initializer finished and the later step threw;
            // every other failure is reported under the node name.
            if (result != null && !string.IsNullOrEmpty(result.Name))
            {
                name = result.Name;
            }
            else
            {
                name = node.Name;
            }

            readErrors.Add(new SubscriptionErrorException(ex, name));
        }

        return result;
    }

    private SubscriptionDelivery ReadDelivery(IACNode deliveryNode)
    {
        var model = new SubscriptionDelivery();

        // A missing attribute reads as 0 and goes through the same check; any value not defined in
        // DeliveryOption, e.g. 99, becomes AttachToEmail.
        var deliveryOptionValue = deliveryNode.GetAttributeInt32(ConfigStorePaths.SubscriptionDeliveryOptionAttribute, 0);
        if (Enum.IsDefined(typeof(DeliveryOption), deliveryOptionValue))
        {
            model.Option = (DeliveryOption)deliveryOptionValue;
        }
        else
        {
            model.Option = DeliveryOption.AttachToEmail;
        }

        if (model.Option == DeliveryOption.UploadToFileServer)
        {
            // The file server path is read only for this option; for any other option
            // FileServerPath keeps its default.
            var fileServerNode = deliveryNode.GetChildByName(ConfigStorePaths.SubscriptionDeliveryFileServerNode);

            model.FileServerPath = fileServerNode.GetAttributeString(ConfigStorePaths.SubscriptionDeliveryFileServerPathAttribute, string.Empty);
        }

        return model;
    }

    private void UpdateLastRunTime(SubscriptionModel model)
    {
        var subscrSchedNode = model.DataNode.GetChildByName(ConfigStorePaths.SubscriptionScheduleRootName);

        // Stored as UTC binary; ReadSchedule reverses this with FromBinary and ToLocalTime.
        subscrSchedNode.SetAttribute(
            ConfigStorePaths.SubscriptionScheduleLastRunAttribute,
            model.Schedule.ScheduleInfo.LastRun.ToUniversalTime().ToBinary());
    }

    private IEnumerable<ReportParameter> ReadParameters(IACNode parametersRoot)
    {
        // Select is lazy; the ToList in the initializer runs it inside the try, so parse errors
        // here are caught as read errors.
        return parametersRoot.GetChildrenDict().Values.Select(this.ReadParameter);
    }

    private ReportParameter ReadParameter(IACNode node)
    {
        var result = new ReportParameter
        {
            Id = new Guid(node.GetName()),
            Name = node.GetAttributeString(ConfigStorePaths.SubscriptionReportParameterNameAttribute),
            DataType = (ParameterDataType)node.GetAttributeInt32(ConfigStorePaths.SubscriptionReportParameterDataTypeAttribute),
        };
        // Values from the multi-valued attribute are appended to the Values list of the new
        // parameter.
        result.Values.AddRange(node.GetAttributeMVString(ConfigStorePaths.SubscriptionReportParameterValuesAttribute).ToList());

        return result;
    }

    private IEnumerable<EmailRecipient> ReadEmailRecipients(IACNode recipientsRoot)
    {
        var result = new List<EmailRecipient>();

        var emailRecipients = recipientsRoot.GetChildrenDict().Values;

        foreach (var child in emailRecipients)
        {
            var emailRecipient = this.ReadEmailRecipient(child);
            // Recipients are deduplicated by email, ignoring case. For example, "a@x" disabled
            // followed by "A@X" enabled gives one recipient with the first Id and spelling, and
            // Enabled true.
            var existEmailRecipient = result.FirstOrDefault(e => string.Equals(e.Email, emailRecipient.Email, StringComparison.OrdinalIgnoreCase));
            if (existEmailRecipient == null)
            {
                result.Add(emailRecipient);
            }
            else
            {
                existEmailRecipient.Enabled |= emailRecipient.Enabled;
            }
        }

        return result;
    }

    private EmailRecipient ReadEmailRecipient(IACNode node)
    {
        var result = new EmailRecipient
        {
            Id = new Guid(node.GetName()),
            Email = node.GetAttributeString(ConfigStorePaths.SubscriptionEmailRecipientValueAttribute),
            Enabled = node.GetAttributeBool(ConfigStorePaths.SubscriptionEmailRecipientEnabledAttribute)
        };

        return result;
    }

    private SubscriptionSchedule ReadSchedule(IACNode scheduleRoot)
    {
        var result = new SubscriptionSchedule();

        DateTime DateTimeNow;

        // The start time is kept as UTC binary and shown in local time.
        if (scheduleRoot.AttributesDict.TryGetValue(ConfigStorePaths.SubscriptionScheduleStartDateTimeAttribute, out IACNodeAttribute startDateTimeAttr))
        {
            DateTimeNow = DateTime.FromBinary(startDateTimeAttr.GetInt64()).ToLocalTime();
        }
        else
        {
            // With no stored start, the current time becomes the start and is stored at once, so
            // reading has a write side effect, and a failed store becomes a read error.
            DateTimeNow = DateTime.Now;
            scheduleRoot.SetAttribute(ConfigStorePaths.SubscriptionScheduleStartDateTimeAttribute, DateTimeNow.ToUniversalTime().ToBinary());
            this.configServer.Store(scheduleRoot, EnumStoreMode.esmUpdate);
        }

        // StartDate and StartTime both get the date at midnight, so the time of day of the stored
        // start is not carried over.
        result.ScheduleInfo.StartDate = DateTimeNow.Date;
        result.ScheduleInfo.StartTime = DateTimeNow.Date;
        // A missing last-run attribute reads as 0, which gives a time at the very start of the
        // DateTime range.
        result.ScheduleInfo.LastRun = DateTime.FromBinary(scheduleRoot.GetAttributeInt64(ConfigStorePaths.SubscriptionScheduleLastRunAttribute, 0L)).ToLocalTime();

        // Only the first child decides the schedule type; First throws if the schedule node has no
        // children, and that becomes a read error.
        var scheduleTypeNode = scheduleRoot.ChildrenDict.Values.First();

        PrivaLio.Controls.Scheduler.ScheduleDateBase scheduleDateInfo = null;

        if (scheduleTypeNode.Name.Equals(ConfigStorePaths.SubscriptionScheduleDailyTypeNode))
        {
            scheduleDateInfo = new PrivaLio.Controls.Scheduler.DayScheduleInfo
            {
                Day = scheduleTypeNode.GetAttributeInt32(ConfigStorePaths.SubscriptionScheduleEveryDaysAttribute)
            };
        }
        else if (scheduleTypeNode.Name.Equals(ConfigStorePaths.SubscriptionScheduleWeeklyTypeNode))
        {
            var weekScheduleInfo = new PrivaLio.Controls.Scheduler.WeekScheduleInfo();

            // Every DayOfWeek gets an entry. For example, a stored [1, 3] gives Monday and
            // Wednesday true and the other days false.
            var dayOfWeeks = scheduleTypeNode.GetAttributeMVInt32(ConfigStorePaths.SubscriptionScheduleDayOfWeekAttribute);
            foreach (DayOfWeek item in Enum.GetValues(typeof(DayOfWeek)))
            {
                var value = dayOfWeeks.Contains((int)item);
                weekScheduleInfo.Days.Add(item, value);
            }

            scheduleDateInfo = weekScheduleInfo;
        }
        else if (scheduleTypeNode.Name.Equals(ConfigStorePaths.SubscriptionScheduleMonthlyTypeNode))
        {
            var monthScheduleInfo = new PrivaLio.Controls.Scheduler.MonthScheduleInfo();
            monthScheduleInfo.DayOfMonth = scheduleTypeNode.GetAttributeInt32(ConfigStorePaths.SubscriptionScheduleDayOfMonthAttribute);

            // Unlike the weekly days, a missing months attribute defaults to an empty array, which
            // leaves every month false.
            var months = scheduleTypeNode.GetAttributeMVInt32(ConfigStorePaths.SubscriptionScheduleMonthAttribute, new int[0]);
            foreach (PrivaLio.Month item in Enum.GetValues(typeof(PrivaLio.Month)))
            {
                var value = months.Contains((int)item);
                monthScheduleInfo.Months.Add(item, value);
            }

            scheduleDateInfo = monthScheduleInfo;
        }

        // Names are compared with case-sensitive ordinal Equals, so any other name ends up here
        // and throws. ReadSubscription records this as a read error.
        if (scheduleDateInfo == null)
        {
            throw new ArgumentException("Can't read schedule by XML: " + scheduleTypeNode.Name);
        }

        result.ScheduleInfo.ScheduleDateInfo = scheduleDateInfo;

        return result;
    }
}
