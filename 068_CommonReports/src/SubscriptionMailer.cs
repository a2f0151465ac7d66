/*
 * Sends subscription emails: at most one message per distinct enabled recipient address. The
 * message either lists that recipient's enabled subscriptions or reports render failures for
 * subscriptions they receive. Both public entry points narrow to enabled subscriptions and gather
 * distinct enabled recipient addresses. They pair each relevant subscription with a string key,
 * either the plan id or a failure's error text, and pass those pairs to
 * SubscriptionErrorBodyTemplate to build the body. The subject comes from the first paired
 * subscription, and SendMail logs delivery exceptions so one failing recipient does not stop the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;
using EllaVan.CommonReports.Properties;

internal sealed partial class SubscriptionMailer
{
    /// <summary>
    /// Used only by SendMail's failure path, to write the event-log entry.
    /// </summary>
    readonly IEventLogger logger;
    public SubscriptionMailer(IEventLogger logger)
    {
        this.logger = logger;
    }
    IEventLogger Logger => logger;

    /// <summary>
    /// Example: enabled subscriptions A (recipients x, y) and B (recipient x) give two mails. x
    /// gets A and B, y gets A, and every pair is keyed by monitorryPlanId. The body is built with
    /// removeFailedSubs set to false.
    /// </summary>
    public void SendSubscriptionEmails(SubscriptionsRoot root, SMTPSettings smtpSettings, string macAddress, string monitorryPlanId)
    {
        // Where is deferred, so root.Subscriptions is re-filtered each time this sequence is
        // enumerated inside the loop.
        var enabledSubscriptions = GetEnabledSubscriptions(root.Subscriptions);
        foreach (var recipient in GetDistinctRecipients(enabledSubscriptions))
        {
            var recipientSubs = GetRecipientSubscriptions(enabledSubscriptions, recipient);
            var subsWithNames = SelectValuesAndErrors(recipientSubs, monitorryPlanId);
            LogSelectedSubscriptions(recipient, subsWithNames);
            // First cannot throw here because the recipient came from these same enabled
            // subscriptions. The subject is taken from the first matching subscription in source
            // order.
            var subject = GetEmailSubject(macAddress, recipientSubs.First());
            SendMail(subject, smtpSettings, PrepareErrorText(subsWithNames, false), recipient);
        }
    }

    private static void LogSelectedSubscriptions(string recipient, IEnumerable<KeyValuePair<string, SubscriptionModel>> recipientSubs)
    {
        foreach (var sub in recipientSubs)
            Trace.TraceInformation("Sending to recipient {0} subscription {1} - {2}", recipient, sub.Key, sub.Value.Name);
    }

    private static IEnumerable<SubscriptionModel> GetEnabledSubscriptions(IEnumerable<SubscriptionModel> subscriptions)
    {
        return subscriptions.Where((subscription) => { return subscription.Enabled; });
    }

    /// <summary>
    /// No attachments are ever added. Any exception is traced with its full text and logged with
    /// only its message, then swallowed so the caller keeps going.
    /// </summary>
    private void SendMail(string subject, SMTPSettings smtpSettings, string body, string recipient)
    {
        var attachments = new List<SubscriptionAttachment>();
        try
        {
            var currentSMTPSettings = smtpSettings;
            string fromAddress = smtpSettings.FromAddress;
            string msgBody = body;
            string subj = subject;
            string toAddress = recipient;
            List<SubscriptionAttachment> attachs = attachments;
            MailController.SendMail(currentSMTPSettings, fromAddress, msgBody, subj, toAddress, attachs);
        }
        catch (Exception ex)
        {
            Trace.TraceError(Resources.SubscriptionErrorSendingErrorToRecipient, recipient, ex.ToString());
            Logger.LogError(Resources.SubscriptionErrorSendingErrorToRecipient, recipient, ex.Message);
        }
    }

    /// <summary>
    /// The match is exact, case-sensitive string equality against the subscription's enabled
    /// recipient entries. Disabled entries do not count.
    /// </summary>
    private static IEnumerable<SubscriptionModel> GetRecipientSubscriptions(IEnumerable<SubscriptionModel> subscriptions, string recipient)
    {
        return subscriptions.Where((subscription) => { return GetNotificationRecipients(subscription).Contains(recipient); });
    }

    public void SendErrorReports(SubscriptionsRoot root, SMTPSettings smtpSettings, string macAddress, IEnumerable<SubscriptionDeliveryErrorInfo> failures, bool removeFailedSubscriptions)
    {
        var enabledSubscriptions = GetEnabledSubscriptions(root.Subscriptions);
        // Only failures to prepare a report (render errors) are reported; send failures are not.
        IEnumerable<SubscriptionDeliveryErrorInfo> credentialFailures =
            failures.Where((failure) => { return failure.ErrorType == SubscriptionDeliveryErrorInfo.DeliveryErrorType.RenderReport; });

        IEnumerable<string> distinctRecipients = GetDistinctRecipients(enabledSubscriptions);
        // Every enabled recipient is visited, but only those tied to a render failure are
        // mailed.
        foreach (var recipient in distinctRecipients)
        {
            Trace.TraceInformation("Sending subscription error notification: to " + recipient);
            SendErrNotification(macAddress, smtpSettings, credentialFailures, recipient, removeFailedSubscriptions);
            Trace.TraceInformation("Sending subscription error notification completed: to " + recipient);
        }
    }

    /// <summary>
    /// Collects every render failure touching this recipient into one mail instead of sending one
    /// mail per failure.
    /// </summary>
    private void SendErrNotification(string macAddress, SMTPSettings smtpSettings, IEnumerable<SubscriptionDeliveryErrorInfo> credentialFailures, string recipient, bool removeFailedSubscriptions)
    {
        IEnumerable<SubscriptionDeliveryErrorInfo> failuresByRecipient = 
            EnumerateFailsForRecipient(credentialFailures, recipient);
        
        // Recipients with no render failures get no mail; without this return, First below
        // would throw on an empty list.
        if (failuresByRecipient.Count() == 0) { return; }

        var errSubscriptions = new List<KeyValuePair<string, SubscriptionModel>>();

        // A subscription that appears in several failures is listed once per failure, each time
        // with that failure's error text.
        foreach (var failure in failuresByRecipient)
        {
            // Unlike the regular path, failure.Subscriptions is not filtered by Enabled here, only
            // by recipient.
            var recSubscriptions = GetRecipientSubscriptions(failure.Subscriptions, recipient);
            errSubscriptions.AddRange(SelectValuesAndErrors(recSubscriptions, failure.ErrorText));
        }
        LogSelectedSubscriptions(recipient, errSubscriptions);

        // The subject comes from the first subscription of the first matching failure.
        var subject = GetEmailSubject(macAddress, errSubscriptions.First().Value);
        SendMail(subject, smtpSettings, PrepareErrorText(errSubscriptions, removeFailedSubscriptions), recipient);
    }
    
    /// <summary>
    /// The string becomes the Key and each subscription the Value. The result is lazy and is
    /// evaluated when enumerated.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, SubscriptionModel>> SelectValuesAndErrors(IEnumerable<SubscriptionModel> errSubscriptions, string error)
    {
        var currentErrorString = error;
        var currentSubscriptions = errSubscriptions;
        return currentSubscriptions.Select(s => new KeyValuePair<string, SubscriptionModel>(currentErrorString, s));
    }

    /// <summary>
    /// A failure is kept if at least one of its subscriptions lists the recipient as an enabled
    /// address.
    /// </summary>
    private static IEnumerable<SubscriptionDeliveryErrorInfo> EnumerateFailsForRecipient(IEnumerable<SubscriptionDeliveryErrorInfo> credentialFailures, string recipient)
    {
        var recipientLocalized = recipient;
        return credentialFailures.Where(f => GetRecipientSubscriptions(f.Subscriptions, recipientLocalized).Count() > 0);
    }

    private static IEnumerable<string> GetDistinctRecipients(IEnumerable<SubscriptionModel> subscriptions)
    {
        // Distinct uses default string equality, so "a@x" and "A@x" count as two recipients.
        // Example: A (x, y enabled) and B (x enabled, z disabled) yield x and y.
        return subscriptions.Where(s => s.Enabled).SelectMany(sub => GetNotificationRecipients(sub)).Distinct();
    }

    private static IEnumerable<string> GetNotificationRecipients(SubscriptionModel subscription)
    {
        // Only recipient entries with Enabled set contribute their Email.
        return subscription.EmailRecipients.Where(recipientEntry => recipientEntry.Enabled).Select(recipientEntry => recipientEntry.Email);
    }

    private static KeyValuePair<string, SubscriptionModel> GetNameAndSubscription(string key, SubscriptionModel subscription)
    {
        string subName = key;
        SubscriptionModel subs = subscription;
        KeyValuePair<string, SubscriptionModel> keyValuePair = new KeyValuePair<string, SubscriptionModel>(subName, subs);
        return keyValuePair;
    }

    /// <summary>
    /// The flag goes unchanged to the template. SendSubscriptionEmails always passes false, while
    /// SendErrorReports passes its caller's choice.
    /// </summary>
    private static string PrepareErrorText(IEnumerable<KeyValuePair<string, SubscriptionModel>> dictWithNames, bool removeFailedSubs)
    {
        var currentDict = dictWithNames;
        bool currentRemove = removeFailedSubs;
        return SubscriptionErrorBodyTemplate.GetSubscriptionErrorBody(currentDict, currentRemove);
    }
}
