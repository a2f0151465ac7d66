/*
 * Builds inactive-account reports and mails them over SMTP, either to administrator addresses or
 * to each account's manager. SendBatchedReports filters a sorted user list and splits it into
 * batches. Each batch goes through SendWithCsv, as a CSV attachment or an HTML body, and then to
 * SendToAdmins. SendPerDomainReports looks up each manager's mail address in the directory and
 * sends that manager only their own users, and SendSingleReport mails a summary. Every send ends
 * in SendByManager, which uses either SmtpClient or System.Web.Mail and turns send failures into
 * InvalidOperationException. LastError is shared state that each attempt overwrites, so after a
 * run it reflects only the latest attempt.
 */
using System;
using System.DirectoryServices;
using System.Collections;
using System.IO;
using System.Net.Mail;
using System.Net;
using System.Text;
using System.Diagnostics;
using EventWriter = Ellavan.IUT.Library.Events.IEventWriter;
using Events = Ellavan.PEA.Library.Events;
using ADInactUserTracker = Ellavan.IUT.Library.ADInactUserTracker;
using Ellavan.IUT.Library;
using PrivaLio.ADInactUserTracker;

/// <summary>
/// all basic action
/// send report to email and manager
/// </summary>
internal sealed class ReportMailer
{
    /// <summary>
    /// Receives warning events when a send fails, and is passed to the report generators.
    /// </summary>
    private readonly EventWriter eventWriter;

    /// <summary>
    /// Holds the latest failure message, or "Noname" when a manager had no address. It is reset to
    /// empty before each send, so read it right after the call you care about.
    /// </summary>
    public string LastError = string.Empty;

    /// <summary>
    /// Only the event writer is kept per instance. SMTP settings come from the CTaskInfo passed to
    /// each call.
    /// </summary>
    public ReportMailer(EventWriter _eventWriter)
    {
        eventWriter = _eventWriter;
    }


    /// <summary>
    /// send a report with the inactive accounts only
    /// </summary>
    /// <param name="mpInfo"> </param>
    /// <param name="aInactreport"> array with the inactive account in the specified domain</param>
    public void SendBatchedReports(CTaskInfo mpInfo, ArrayList aInactreport)
    {
        Trace.TraceInformation("Beginning Send Simple Report");
        // Sorts the caller's list in place with LogonComparer. The batches and their rows follow
        // that order, and the caller sees the reordered list afterwards.
        aInactreport.Sort(new LogonComparer());
        int maxItemsInReport;
        ArrayList failedUsers;
        // Stays true until any batch is sent, and decides whether the final report with no rows
        // goes out.
        bool bSended = true;
        // Batch size, read from the registry and 2500 by default.
        int nThreshold = GetMaximalRowCount();
        var isUserOutReportInfoEnabled = GetIsUserOutReportInfoEnabled();

        failedUsers = new ArrayList(nThreshold);
        // maxItemsInReport serves only as the index into aInactreport.
        for (maxItemsInReport = 0; maxItemsInReport < aInactreport.Count; maxItemsInReport++)
        {
            // Disabled accounts with an empty userOutReportInfo are left out of every report.
            // Enabled accounts, and disabled ones that carry userOutReportInfo, are kept. Skipped
            // accounts are traced only when Globals.TraceLevel is above zero.
            if (((ADInactUserTracker.SUserInfo)aInactreport[maxItemsInReport]).Enabled == false &&
                string.IsNullOrEmpty(((ADInactUserTracker.SUserInfo)aInactreport[maxItemsInReport]).userOutReportInfo))
            {
                if (Globals.TraceLevel > 0)
                {
                    Trace.TraceInformation("---Account: " + ((ADInactUserTracker.SUserInfo)aInactreport[maxItemsInReport]).sAMAccountName);
                    Trace.TraceInformation("Enabled Status: " + ((ADInactUserTracker.SUserInfo)aInactreport[maxItemsInReport]).Enabled.ToString()
                        + "---userOutReportInfo: " + ((ADInactUserTracker.SUserInfo)aInactreport[maxItemsInReport]).userOutReportInfo);
                }
                continue;
            }
            failedUsers.Add(aInactreport[maxItemsInReport]);
            // The list is cleared after each send, so this fires exactly when the batch reaches
            // nThreshold. With the default 2500 and 6000 kept users, two batches of 2500 go out
            // here and the remaining 1000 are sent after the loop.
            if ((failedUsers.Count % nThreshold) == 0)
            {
                bSended = false;
                SendWithCsv(mpInfo, failedUsers);
                failedUsers.Clear();
            }
        }
        // Sends the last partial batch. When the kept count is an exact multiple of the threshold,
        // the list is already empty here and this is skipped.
        if (failedUsers.Count > 0)
        {
            bSended = false;
            SendWithCsv(mpInfo, failedUsers);
        }
        //send the message
        if (bSended && isUserOutReportInfoEnabled)
        {
            SendWithCsv(mpInfo, failedUsers);
        }
    }

    private void SendWithCsv(CTaskInfo mpInfo, ArrayList aInactreport)
    {
        // The CSV attachment is used only for a non-empty list. An empty list falls back to the
        // HTML report even when IsUseCSV is set.
        if (mpInfo.IsUseCSV && aInactreport.Count > 0)
            SendWithCombinedCsv(mpInfo, aInactreport);
        else
        {
            // Loads the Trace template for the running version. The combined CSV path and the
            // error report use this same template family.
            var usersCsvPath = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, mpInfo.templateFolder, SharedFuncs.TemplateType.Trace);
            var customMailReport = new CustomMailReportIUT(usersCsvPath, Globals.MbFullVersion);

            var msgMail = new MailMessage { IsBodyHtml = true };
            SetSubjectFromXmlConfig(customMailReport, msgMail);
            // Swaps the placeholders in the configured subject for the managed object name and the
            // task's MPName. Every other message builder here repeats these same two replacements.
            msgMail.Subject = msgMail.Subject.Replace("<managedObjectName>", HelperFunc.GetManagedObjectName(mpInfo));
            msgMail.Subject = msgMail.Subject.Replace("<misProcessingName>", mpInfo.MPName);
            msgMail.Body += ReportBuilder2.GenerateReport(mpInfo, aInactreport, customMailReport, customMailReport.Header, SharedFuncs.TemplateType.Trace, eventWriter);

            // The HTML body is echoed to the console only in interactive runs, not in silent or
            // service mode.
            if (!CollectorRunner.IsSilent() && !CollectorRunner.IsServiceMode())
            {
                CollectorRunner.WriteToConsole(msgMail.Body);
            }

            SendToAdmins(msgMail, mpInfo);
        }
    }

    /// <summary>
    /// send the message to every administrator address, one envelope per address
    /// </summary>
    private void SendToAdmins(MailMessage msgMail, CTaskInfo mpInfo)
    {
        string adminAddress;
        // Each configured administrator address gets its own send of the same message.
        foreach (string address in mpInfo.lstAdminAddrs)
        {
            adminAddress = address;
            LastError = string.Empty;
            // The MailMessage is reused, so To is cleared first. This way each recipient never
            // sees the other administrators.
            msgMail.To.Clear();
            // A failure for one address is logged as a warning event, on the console and in the
            // trace. The loop then moves on to the next address instead of stopping.
            try
            {
                msgMail.To.Add(adminAddress);
                SendByManager(mpInfo, msgMail);
            }
            catch (Exception ex)
            {
                // Keeps the inner exception's whole text here, not only its message.
                LastError = string.Format("{0} {1}", ex.Message, ex.InnerException);
                eventWriter.WriteEvent(Events.Event.GetTargetWarningEvent(HelperFunc.GetManagedObjectName(mpInfo),
                    String.Format("Could not send to manager with email '{0}'", adminAddress), ex));
                CollectorRunner.WriteToConsole(string.Format(ResourceStrings.LocalizedString122(), adminAddress, LastError));
                Trace.TraceError(string.Format("The email could not be sent: {0}", ex));
            }
        }
    }

    private void SendWithCombinedCsv(CTaskInfo mpInfo, ArrayList aInactreport)
    {
        Trace.TraceInformation("Beginning Send With Combined Csv");
        // The CSV file name is the encoded managed object name followed by a localized suffix.
        string csvFileName = sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(HelperFunc.GetManagedObjectName(mpInfo)) + ResourceStrings.LocalizedString002();
        try
        {
            using (var csvFile = new CsvFile(csvFileName))
            {
                var reportBuilder = new CsvReportBuilder(csvFile);
                Attachment attachment;
                string templateFolder = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, mpInfo.templateFolder, SharedFuncs.TemplateType.Trace);
                CustomMailReportIUT customMailReport = CreateCustomMailReport(templateFolder);
                // ReportDirector fills the builder with the users' rows, using the template
                // settings, before the message is built from it.
                ReportDirector.Construct(reportBuilder, aInactreport, customMailReport);
                // Starts as null so the finally block can tell whether ReportWithOneFile created
                // an attachment.
                attachment = null;
                try
                {
                    MailMessage mailMessage = ReportWithOneFile(mpInfo, reportBuilder, out attachment);
                    SendToAdmins(mailMessage, mpInfo);
                }
                finally
                {
                    // Disposes the attachment after all administrator sends and before the CsvFile
                    // is disposed, whether sending succeeded or threw.
                    if (attachment != null)
                    {
                        attachment.Dispose();
                    }
                }
            }
            // Removes the exported file after the using block has disposed the CsvFile. A failed
            // delete is only traced.
            deleteExportFile(csvFileName);
        }
        catch (Exception ex)
        {
            // A failure while building or attaching the CSV is mailed to the administrators as an
            // error report instead of the user report. Per-address send failures never reach here,
            // because SendToAdmins catches them.
            Trace.TraceError(string.Format("The csv report could not be sent: {0}", ex));
            SendErrorReport(mpInfo, ex);
        }
    }

    private void SendErrorReport(CTaskInfo mpInfo, Exception ex)
    {
        // The body is built from the exception message, and the message goes to every
        // administrator like a normal report.
        MailMessage mailMessage = ReportWithException(mpInfo, ex, eventWriter);
        SendToAdmins(mailMessage, mpInfo);
    }

    /// <summary>
    /// extend the simple report for domains which has differents admins
    /// The userlist must sort by admin
    /// </summary>
    /// <param name="mpInfo"> </param>
    /// <param name="aReport"> Hashtable with account in the domain </param>
    public void SendPerDomainReports(CTaskInfo mpInfo, Hashtable aReport)
    {
        // Each Hashtable key is used as a manager's directory path, and each value as that
        // manager's ArrayList of users. One mail goes to each manager whose list is non-empty.
        Trace.TraceInformation("Beginning Send Report By Manager List");
        DirectoryEntry entry;
        string strEmail, strDefaultEmail, sUserChain, zcBaseFilter;
        DictionaryEntry item;
        int indexOfDomainInfo;
        ArrayList lstUsers;
        string usersCsvTemplateFile;

        if (aReport == null)
        {
            Trace.TraceInformation("List of failed users has not been allocated");
            return;
        }

        // Uses the Collect template, not the Trace template of the administrator reports. It is
        // loaded once and reused for every manager.
        usersCsvTemplateFile = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, mpInfo.templateFolder, SharedFuncs.TemplateType.Collect);
        var customMailReport = new CustomMailReportIUT(usersCsvTemplateFile, Globals.MbFullVersion);

        foreach (DictionaryEntry item1 in aReport)
        {
            item = item1;
            try
            {
                strEmail = String.Empty;
                // Despite its name, this holds the LDAP path of the domain, which is the search
                // base for the fallback lookup.
                strDefaultEmail = String.Format("LDAP://{0}", mpInfo.strDomainName);
                try
                {
                    // First binds directly to the key as a directory path and reads its first mail
                    // value. A failed bind is only traced and leaves strEmail empty.
                    var user = new DirectoryEntry(String.Format("LDAP://{0}", item.Key));
                    if (user.Properties.Contains("mail"))
                        strEmail = (String)user.Properties["mail"][0];
                    if (String.IsNullOrEmpty(strEmail))
                        Trace.TraceError("The manager for user {0} has not an mail set it", item.Key);
                }
                catch
                {
                    Trace.TraceError(String.Format("The manager for user {0} could not be found.", item.Key));
                }

                // Fallback: searches the whole domain subtree for a person, with a filter term
                // derived from the key.
                if (String.IsNullOrEmpty(strEmail))
                {
                    var fields = new[] { "adspath", "mail" };
                    entry = new DirectoryEntry(strDefaultEmail);

                    // For a key "CN=Mgr,OU=Ops,DC=Corp", lowering gives "cn=mgr,ou=ops,dc=corp".
                    // Cutting at the first ",dc=" gives "cn=mgr,ou=ops", and removing the first
                    // "cn=" gives "mgr,ou=ops". That text becomes the last term of the filter.
                    sUserChain = item.Key.ToString();
                    sUserChain = sUserChain.ToLower();
                    indexOfDomainInfo = sUserChain.IndexOf(",dc=", StringComparison.Ordinal);
                    if (indexOfDomainInfo >= 0)
                    {
                        sUserChain = sUserChain.Remove(indexOfDomainInfo, sUserChain.Length - indexOfDomainInfo);
                    }
                    indexOfDomainInfo = sUserChain.IndexOf("cn=", StringComparison.Ordinal);
                    if (indexOfDomainInfo >= 0)
                    {
                        sUserChain = sUserChain.Remove(indexOfDomainInfo, 3);
                    }

                    zcBaseFilter = string.Format("(&(adspath=LDAP*)(objectClass=user)(objectCategory=person)({0}))", sUserChain);
                    var search = new DirectorySearcher(entry, zcBaseFilter, fields, SearchScope.Subtree);
                    // Only the first match is used.
                    var result = search.FindOne();
                    entry = result.GetDirectoryEntry();
                    if (entry.Properties.Contains("mail"))
                        strEmail = (string)entry.Properties["mail"][0];
                }

                // Every value in the table must be an ArrayList. Managers with an empty list get
                // no mail.
                lstUsers = (ArrayList)item.Value;
                if (lstUsers.Count > 0)
                {
                    // Sorts each manager's list in place, the same way as the batched report.
                    lstUsers.Sort(new LogonComparer());

                    if (!string.IsNullOrEmpty(strEmail))
                    {
                        var msgMail = new MailMessage { IsBodyHtml = true };

                        SetSubjectFromXmlConfig(customMailReport, msgMail);
                        msgMail.Subject = msgMail.Subject.Replace("<managedObjectName>", HelperFunc.GetManagedObjectName(mpInfo));
                        msgMail.Subject = msgMail.Subject.Replace("<misProcessingName>", mpInfo.MPName);
                        msgMail.Body += ReportBuilder2.GenerateReport(
                            mpInfo, 
                            lstUsers, 
                            customMailReport, 
                            customMailReport.Header, 
                            SharedFuncs.TemplateType.Collect, 
                            eventWriter
                        );
                        LastError = string.Empty;

                        msgMail.To.Clear();
                        // A failed send to one manager is logged, and the loop continues with the
                        // next manager.
                        try
                        {
                            msgMail.To.Add(strEmail);
                            SendByManager(mpInfo, msgMail);
                        }
                        catch (Exception ex)
                        {
                            LastError = ex.Message + ex.InnerException;
                            eventWriter.WriteEvent(Events.Event.GetTargetWarningEvent(HelperFunc.GetManagedObjectName(mpInfo),
                            String.Format("Could not send to manager with email '{0}'",
                            strEmail), ex));
                            Trace.WriteLine(String.Format("Email could not be sent. {0}.", ex));
                        }
                    }
                    else
                    {
                        // A manager with no address found by either lookup gets no mail, and their
                        // users go unreported in this call.
                        LastError = "Noname";
                        Trace.TraceWarning("User {0} has no email set. No email was sent.", item.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as in the directory search, the cast or report
                // generation, is logged and returns at once. The remaining managers in the table
                // then get no mail in this call.
                LastError = String.Format("{0}{1}", ex.Message, ex.InnerException == null ? String.Empty : ex.InnerException.Message);
                eventWriter.WriteEvent(Events.Event.GetTargetWarningEvent(HelperFunc.GetManagedObjectName(mpInfo),
                    String.Format("Could not send to manager with email '{0}'", item.Key), ex));
                Trace.TraceError(String.Format("The Email could not be send {0}.", LastError));
                return;
            }
        }
    }

    /// <summary>
    /// Returns the attachment through the out parameter so the caller can dispose it after every
    /// send. The rows travel only in the attachment, and the body is the default report from
    /// BuildDefaultReport.
    /// </summary>
    private static MailMessage ReportWithOneFile(CTaskInfo mpInfo, ReportBuilder reportBuilder, out Attachment attachment)
    {
        string templateFolder = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, mpInfo.templateFolder, SharedFuncs.TemplateType.Trace);
        MailMessage mailMessage = new MailMessage();
        var customReport = new CustomMailReportIUT(templateFolder, true);

        attachment = new Attachment(reportBuilder.GetReport());
        mailMessage.Attachments.Add(attachment);
        mailMessage.Body = GetBody(mpInfo);
        mailMessage.IsBodyHtml = true;
        // An empty or null template subject falls back to the localized default subject.
        mailMessage.Subject = string.IsNullOrEmpty(customReport.Subject) ? ResourceStrings.LocalizedString096() : customReport.Subject;
        mailMessage.Subject = mailMessage.Subject.Replace("<managedObjectName>", HelperFunc.GetManagedObjectName(mpInfo));
        mailMessage.Subject = mailMessage.Subject.Replace("<misProcessingName>", mpInfo.MPName);
        return mailMessage;
    }

    private static string GetBody(CTaskInfo mpInfo)
    {
        string result = ReportBuilder2.BuildDefaultReport(mpInfo);
        return result;
    }

    /// <summary>
    /// error or empty report
    /// </summary>
    private static MailMessage ReportWithException(CTaskInfo mpInfo, Exception ex, EventWriter eventWriter)
    {
        // Uses the same template and subject rules as ReportWithOneFile. The only difference is
        // the body, which ReportBuilder2.ReportError builds from the exception message.
        string templateFolder = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, mpInfo.templateFolder, SharedFuncs.TemplateType.Trace);
        MailMessage mailMessage = new MailMessage();
        var customReport = new CustomMailReportIUT(templateFolder, true);
        mailMessage.Body = GetBody(mpInfo, ex.Message, eventWriter);
        mailMessage.IsBodyHtml = true;
        mailMessage.Subject = string.IsNullOrEmpty(customReport.Subject) ? ResourceStrings.LocalizedString096() : customReport.Subject;
        mailMessage.Subject = mailMessage.Subject.Replace("<managedObjectName>", HelperFunc.GetManagedObjectName(mpInfo));
        mailMessage.Subject = mailMessage.Subject.Replace("<misProcessingName>", mpInfo.MPName);
        return mailMessage;
    }

    /// <summary>
    /// Get body of the error report
    /// </summary>
    private static string GetBody(CTaskInfo mpInfo, string errorMessage, EventWriter eventWriter)
    {
        string result = ReportBuilder2.ReportError(mpInfo, errorMessage, eventWriter);
        return result;
    }

    /// <summary>
    /// Read ‘Subject’ params from config and put it into MailMessage object
    /// </summary>
    /// <param name="customMailReport"> </param>
    /// <param name="mailMessage"></param>
    private static void SetSubjectFromXmlConfig(CustomMailReportIUT customMailReport, MailMessage mailMessage)
    {
        // Only an empty subject is replaced by the localized default. Callers then replace the
        // placeholders in whichever subject results.
        mailMessage.Subject = customMailReport.Subject == String.Empty ? ResourceStrings.LocalizedString096() : customMailReport.Subject;
    }


    /// <summary>
    /// send the summary report to the administrators
    /// </summary>
    /// <param name="mpInfo"> </param>
    public void SendSingleReport(CTaskInfo mpInfo)
    {
        // Needs no user list. The body comes from GenerateSummaryReport in Default mode and is
        // sent to each administrator.
        Trace.TraceInformation("Beginning Send By Manager");
        string templateFolder = SharedFuncs.GetReportTemplateVersionBased(Globals.MbFullVersion, mpInfo.templateFolder, SharedFuncs.TemplateType.Trace);
        var customMailReport = new CustomMailReportIUT(templateFolder, Globals.MbFullVersion);

        var msgMail = new MailMessage { IsBodyHtml = true };

        SetSubjectFromXmlConfig(customMailReport, msgMail);
        msgMail.Subject = msgMail.Subject.Replace("<managedObjectName>", HelperFunc.GetManagedObjectName(mpInfo));
        msgMail.Subject = msgMail.Subject.Replace("<misProcessingName>", mpInfo.MPName);
        msgMail.Body += ReportBuilder2.GenerateSummaryReport(mpInfo, eventWriter, ReportBuilder2.OutputMode.Default);

        SendToAdmins(msgMail, mpInfo);
    }


    /// <summary>
    /// send the message through the configured SMTP server
    /// </summary>
    /// <param name="mpInfo"> </param>
    /// <param name="msgMail"> Email body </param>
    private void SendByManager(CTaskInfo mpInfo, MailMessage msgMail)
    {
        // Implicit SSL, where TLS starts on connect, needs both flags. It goes through
        // System.Web.Mail, because SmtpClient's EnableSsl only negotiates TLS after connecting.
        if ((mpInfo.bUseSSL) && (mpInfo.bUseSSLImplicit))
        {
            SendByManagerWithSslImplicit(mpInfo, msgMail);
        }
        else
        {
            var smtpClient = new SmtpClient
            {
                Host = mpInfo.strSmtpServer,
                Port = mpInfo.nSmtpPort,
                EnableSsl = mpInfo.bUseSSL
            };

            var networkCredential = new NetworkCredential();

            if (mpInfo.bUseAuth)
            {
                // For "CORP\svc" the Domain becomes "CORP" and the UserName "svc". For "svc" only
                // UserName is set. For "a\b\c" the UserName becomes "a" and no domain is set.
                var nameParts = mpInfo.strUserName.Split(new[] { '\\' });
                if (nameParts.Length == 2)
                {
                    networkCredential.Domain = nameParts[0];
                    networkCredential.UserName = nameParts[1];
                }
                else
                {
                    networkCredential.UserName = nameParts[0];
                }
                networkCredential.Password = mpInfo.strUserPassword;

                smtpClient.Credentials = networkCredential;
            }
            // The timeout is in milliseconds, so this is 100 seconds.
            smtpClient.Timeout = 100000;
            msgMail.SubjectEncoding = Encoding.UTF8;
            msgMail.BodyEncoding = Encoding.UTF8;
            try
            {
                // strSmtpUser is used as the sender address when it contains "@". Otherwise it is
                // joined with strDomainName as user@domain.
                msgMail.From = mpInfo.strSmtpUser.Contains("@") ? new MailAddress(mpInfo.strSmtpUser) : new MailAddress(string.Format("{0}@{1}", mpInfo.strSmtpUser, mpInfo.strDomainName));
                smtpClient.Send(msgMail);
            }
            catch (Exception ex)
            {
                // Combines the outer message with the inner message, if any. It is rethrown as
                // InvalidOperationException so SendToAdmins and SendPerDomainReports can catch it,
                // and the original exception type is not kept.
                LastError = string.Format("{0}{1}", ex.Message, ex.InnerException == null ? string.Empty : ex.InnerException.Message);
                throw new InvalidOperationException(LastError);
            }
        }
    }

    private void SendByManagerWithSslImplicit(CTaskInfo mpInfo, MailMessage msgMail)
    {
        // Copies subject, body, format and recipients from the prepared MailMessage onto a
        // System.Web.Mail message, whose server, port, credentials and SSL come from CTaskInfo
        // fields.
        var mail = new System.Web.Mail.MailMessage();
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", mpInfo.strSmtpServer);
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", mpInfo.nSmtpPort);
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", 1);
        if (mpInfo.bUseAuth)
        {
            mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", mpInfo.strSmtpUser);
            mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", mpInfo.strUserPassword);
        }
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", mpInfo.bUseSSLImplicit);
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpconnectiontimeout", 100);
        try
        {
            mail.From = mpInfo.strSmtpUser.Contains("@") ? new MailAddress(mpInfo.strSmtpUser).ToString() : new MailAddress(string.Format("{0}@{1}", mpInfo.strSmtpUser, mpInfo.strDomainName)).ToString();
            mail.Subject = msgMail.Subject;
            mail.BodyEncoding = msgMail.SubjectEncoding;
            mail.Body = msgMail.Body;
            mail.BodyFormat = msgMail.IsBodyHtml ? System.Web.Mail.MailFormat.Html : System.Web.Mail.MailFormat.Text;
            // One Send per recipient. The same message is reused with only To replaced each time.
            foreach (MailAddress address in msgMail.To)
            {
                mail.To = address.Address;
                System.Web.Mail.SmtpMail.Send(mail);
            }
        }
        catch (System.Runtime.InteropServices.COMException ex)
        {
            // Prefers the inner exception's message. Only COMException is converted here; other
            // exceptions propagate unchanged.
            LastError = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
            Trace.TraceInformation("{0}{1}", ex.Message, ex.InnerException);
            throw new InvalidOperationException(LastError);
        }
    }

    private static bool GetIsUserOutReportInfoEnabled()
    {
        // Defaults to true. A registry value of 0 gives false and any other integer gives true. A
        // missing or non-numeric value keeps true.
        bool result = true;
        object result1 = HelperFunc.GetRegistryValue("IsUserOutReportInfoEnabled");
        if (result1 != null)
        {
            int nresult;
            if (int.TryParse(result1.ToString(), out nresult))
            {
                result = (nresult == 0) ? false : true;
            }
        }
        return result;
    }
    
    private static int GetMaximalRowCount()
    {
        // Defaults to 2500, and any registry value that parses as an integer replaces it.
        int result = 2500;
        object result1 = HelperFunc.GetRegistryValue("MaximalNotificationReport");
        if (result1 != null)
        {
            int nresult;
            if (int.TryParse(result1.ToString(), out nresult))
            {
                result = (int)nresult;
            }
        }
        return result;
    }

    private static CustomMailReportIUT CreateCustomMailReport(string templateFolder)
    {
        // Builds the template for the running version from the given folder.
        var customMailReport = new CustomMailReportIUT(templateFolder, Globals.MbFullVersion);
        return customMailReport;
    }

    private static void deleteExportFile(string fileToDelete)
    {
        // A failed delete is only traced and never thrown, so a completed send is not reported as
        // an error.
        try
        {
            // clean up file after sending
            File.Delete(fileToDelete);
        }
        catch (Exception ex)
        {
            string Message = string.Format("Trace cannot delete exported file {0} {1}", fileToDelete, ex);
            Trace.TraceError(Message);
        }
    }
}
