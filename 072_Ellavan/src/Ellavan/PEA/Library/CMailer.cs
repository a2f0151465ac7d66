/*
 * Builds notification mail from templates and sends it to users, to managers looked up in Active
 * Directory, and to admin addresses. User messages go out as HTML with inline images, or as plain
 * text for SMS, and the admin report can instead be a CSV attachment. Callers set Pbar and
 * IsCanceled on one instance and then call the send methods. Each send method loops over its
 * recipients, and when one send fails it appends to LastError and StrSentErrors and writes a
 * warning event, then moves on to the next recipient. Cancellation is cooperative: CheckIfCanceled
 * throws, and the user loops recognise that exception by its message text and return false.
 * StrSentErrors collected by earlier calls is passed into the CSV admin report body, so that
 * report reflects the sends made before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Mail;
using System.DirectoryServices;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using LinkedResource = System.Net.Mail.LinkedResource;
using Ellavan.PEA.Library.Events;
using PrivaLio;
using sessioninterfaces;

namespace Ellavan.PEA.Library
{
    public class CMailer
    {
        /// <summary>
        /// Optional progress display. When it is null, the user loops write their start messages to
        /// Trace instead.
        /// </summary>
        public PrivaLio.ProgressBarF Pbar;
        /// <summary>
        /// Injected once in the constructor. It receives one warning event for each failed send to
        /// a manager, admin or user.
        /// </summary>
        private readonly IEventWriter _eventWriter;
        public CMailer(IEventWriter eventWriter)
        {
            this._eventWriter = eventWriter;
        }

        #region Fields

        /// <summary>
        /// Read only by CheckIfCanceled, which runs at the start of each user iteration. Nothing in
        /// this class resets it, so once it is set, every later user loop on this instance stops at
        /// its first user.
        /// </summary>
        private bool _cancelFlag;
        /// <summary>
        /// Gets one entry per failed recipient and is never cleared here, so it keeps growing
        /// across calls on the same instance.
        /// </summary>
        private readonly List<string> _strSentErrors = new List<string>();
        /// <summary>
        /// Exposed through ZeroUsrNotify. No method in this class reads it.
        /// </summary>
        private bool _isZeroUsrNotifyEnable = true;
        /// <summary>
        /// Failure texts are appended by concatenation and the field is never reset, so LastError
        /// holds the history of every call made on this instance.
        /// </summary>
        private string _lastError = string.Empty;
        public string LastError
        {
            get { return _lastError; }
        }
        public bool IsCanceled
        {
            get { return _cancelFlag; }
            set { _cancelFlag = value; }
        }
        public bool ZeroUsrNotify
        {
            get { return _isZeroUsrNotifyEnable; }
            set { _isZeroUsrNotifyEnable = value; }
        }
        public List<string> StrSentErrors
        {
            get { return _strSentErrors; }
        }
        #endregion

        #region Main Function
        /// <summary>
        /// Reads the template once, and that template supplies both the subject and the header
        /// text. For email (isNotSms true) the body becomes an HTML alternate view with images
        /// linked inline. For SMS it becomes a plain Body with the HTML tags removed.
        /// </summary>
        public static MailMessage CreateUserMailMessage(string templatePath, SUserInfo user, CTaskInfo taskInfo, string strForTitle, bool isNotSms)
        {

            MailMessage ret;

            var ctp = CReport.GetMailReport(templatePath, false);
            ret = new MailMessage();
            // In the SMS case this can throw when the user has no address in the configured
            // property, and the exception goes straight to the caller.
            AddRecepientToUser(user, isNotSms, ret);
            SetSubject(user, taskInfo, ctp, ret);
            // report is the template header with user and server placeholders filled in. For email
            // it is then wrapped by CReport.GetReport; for SMS it is used directly.
            string report = CreateUserReport(user, ctp);

            if (isNotSms)
            {
                string output = CReport.GetReport(report, null, ctp.Header, CReport.ReportTo.User);
                // Runs before the view is created because the view is built from this string. It
                // rewrites local image references in output to cid: references and returns the
                // matching resources.
                var imagesList = HandlingImagesAccordingToRTF(ref output);
                AlternateView av = AlternateView.CreateAlternateViewFromString(output, null, @"text/html");

                // Each resource's ContentId equals a cid: value now in the HTML, which lets mail
                // clients show the image inline instead of as a separate attachment.
                foreach (LinkedResource linkedResource in imagesList)
                {
                    av.LinkedResources.Add(linkedResource);
                }
                ret.AlternateViews.Add(av);
                ret.IsBodyHtml = true;
            }
            else
            {
                // The SMS path gets no alternate view and IsBodyHtml stays false, so only the
                // tag-stripped text is sent.
                ret.Body = report.RemoveHTMLTags();
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Produces the same text that CreateUserMailMessage would use as its body, but builds no
        /// MailMessage and adds no recipients. Images are not rewritten here, so local image
        /// references stay in the returned HTML.
        /// </summary>
        public static string CreateUserReport(string templatePath, SUserInfo user, CTaskInfo taskInfo, string strForTitle, bool isNotSms)
        {
            var ctp = CReport.GetMailReport(templatePath, false);
            string body = CreateUserReport(user, ctp);
            string report;
            if (isNotSms)
            {
                report = CReport.GetReport(body, null, ctp.Header, CReport.ReportTo.User);
            }
            else {
                report = body.RemoveHTMLTags();
            }
            return report;
        }

        /// <summary>
        /// For each manager key, finds the mail address in Active Directory, sorts that manager's
        /// report list, and sends one message. Returns at once when manager notification is off.
        /// Any exception reaching the outer catch ends the loop for all remaining managers.
        /// </summary>
        public void SendMailToManagers(CTaskInfo ti, Hashtable managers, string body)
        {
            if (!ti.BNotifyManagers)
                return;
            foreach (DictionaryEntry entry in managers)
            {
                // The raw key is the fallback name for log text until a displayName is found.
                var strManagerForLog = entry.Key as string;

                try
                {

                    DirectoryEntry managerEntry = null;
                    string strManager = String.Empty , domainPath;
                    domainPath = "LDAP://" + ti.StrDomainName;

                    try
                    {
                        // The key is used as the LDAP path. Stored credentials are used only when
                        // Login is non-empty; otherwise the entry binds as the process identity.
                        // The bind is lazy, so a bad path fails on the Properties access and is
                        // caught below.
                        managerEntry = string.IsNullOrEmpty(ti.Credentials.Login) ? new DirectoryEntry(string.Format("LDAP://{0}", entry.Key)) : new DirectoryEntry(string.Format("LDAP://{0}", entry.Key), ti.Credentials.Login, ti.Credentials.Password);
                        if (managerEntry.Properties.Contains("mail"))
                        {
                            strManager = (string)managerEntry.Properties["mail"][0];
                        }
                        if (managerEntry.Properties.Contains("displayName"))
                        {
                            strManagerForLog = (string)managerEntry.Properties["displayName"][0];
                        }
                        // A missing address is only logged here. The directory search below is
                        // then tried as a second lookup.
                        if (string.IsNullOrEmpty(strManager))
                        {
                            string msg = string.Format("Can not find the manager E-MAIL for the manager {0}!",
                                                       entry.Key);
                            Trace.TraceError(msg);
                        }
                    }
                    catch
                    {
                        string msg = string.Format("Can not find the manager {0} in the AD!",
                                                                             entry.Key);
                        Trace.TraceError(msg);    
                    }
                   


                    // Second lookup: searches the subtree under the domain root when the direct
                    // bind produced no address.
                    if (string.IsNullOrEmpty(strManager))
                    {
                
                        string[] propToLoad = new[] { "mail", "displayName" };
                       

                        managerEntry = string.IsNullOrEmpty(ti.Credentials.Login) ? new DirectoryEntry(domainPath) : new DirectoryEntry(domainPath, ti.Credentials.Login, ti.Credentials.Password);

                        // Reduces the key to a bare common name. For example,
                        // "CN=Mgr1,OU=Staff,DC=corp" becomes "cn=mgr1,ou=staff,dc=corp", then
                        // "cn=mgr1" after cutting at the first comma, then "mgr1" after removing
                        // "cn=".
                        string cn = entry.Key.ToString();
                        cn = cn.ToLower();
                        int index = cn.IndexOf(",", StringComparison.Ordinal);
                        if (index >= 0)
                            cn = cn.Remove(index, cn.Length - index);
                        index = cn.IndexOf("cn=", StringComparison.Ordinal);
                        if (index >= 0)
                            cn = cn.Remove(index, 3);
                        

                        DirectorySearcher dSearcher = new DirectorySearcher(managerEntry, string.Format("(objectClass=manager)", cn), propToLoad, SearchScope.Subtree);

                        // FindOne returns null when nothing matches, and calling GetDirectoryEntry
                        // on that null throws. The outer catch then records the error and returns,
                        // so the managers after this one get no mail.
                        managerEntry = dSearcher.FindOne().GetDirectoryEntry();
                         
                        if (managerEntry.Properties.Contains("mail"))
                            strManager = (string)managerEntry.Properties["mail"][0];
                    }


                    // The value must be an ArrayList. Any other type throws here and reaches the
                    // outer catch.
                    ArrayList lstReport = (ArrayList)entry.Value;
                    // Managers with an empty report list are skipped with no mail and no error
                    // entry.
                    if (lstReport.Count <= 0)
                    {
                        continue;
                    }
                    // Sorts in place, so the caller's list is reordered.
                    lstReport.Sort(new PenObjectComparer());
                    if (!string.IsNullOrEmpty(strManager))
                    {
                        MailMessage mailMessage = new MailMessage();

                        // Reads the manager template again for each manager to get the subject,
                        // falling back to a localized default when the subject is empty.
                        string subject = CReport.GetMailReport(ti.ManagerReportTemplate, true).Subject;
                        mailMessage.Subject = !string.IsNullOrEmpty(subject) ? subject : ResourceStrings.GetLocalizedString59();
                        mailMessage.Subject = mailMessage.Subject.Replace("#SERVER#", HelperFunc.GetManagedObjectName(ti));
                        mailMessage.Subject = mailMessage.Subject.Replace("#DOMAIN#", ti.MPName);

                        mailMessage.IsBodyHtml = true;
                        // A non-empty body argument replaces the per-manager report, so in that
                        // case every manager gets the same text. When the generated body is empty,
                        // nothing is sent and nothing is recorded.
                        mailMessage.Body = body.Length > 0 ? body : CReport.CreateReportBodyForManager(ti, lstReport, _eventWriter);
                        if (string.IsNullOrEmpty(mailMessage.Body))
                        {
                            continue;
                        }

                        try
                        {
                            // Adding a malformed address throws FormatException, which the catch
                            // below records like a failed send.
                            mailMessage.To.Add(strManager);
                            PrivaLio.MailSender mailSender = new PrivaLio.MailSender(ti, mailMessage, Program.SMTPTimeout);
                            mailSender.SmartSendMail();
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Send mail to manager failed." + ex);
                            _lastError += "Send mail to manager " + strManagerForLog + " failed." + ex.Message + Environment.NewLine;
                            _strSentErrors.Add("Send mail to manager " + strManagerForLog);
                            _eventWriter.WriteEvent(Ellavan.PEA.Library.Events.Event.GetTargetWarningEvent(ti.StrDomainName, String.Format(ResourceStrings.GetLocalizedString74(), mailMessage.To, ex.Message), ex));
                        }

                    }
                    else
                    {
                        // Both lookups failed to find an address, so the failure is recorded
                        // without trying to send.
                        _lastError += "Send mail to manager " + strManagerForLog + " failed. Ignore sending mail to manager!" + Environment.NewLine;
                        _strSentErrors.Add("Send mail to manager " + strManagerForLog + " failed. Ignore sending mail to manager!");
                        Trace.TraceWarning("Send mail to manager failed. Can not find the manager {0} in the AD!", new Object[] { entry.Key });
                    }
                }
                catch (Exception ex)
                {
                    // Returning here, rather than continuing, ends the loop for all remaining
                    // managers.
                    _lastError += "Send mail to manager " + strManagerForLog + " failed." + ex.Message + Environment.NewLine;
                    _strSentErrors.Add("Send mail to manager " + strManagerForLog);
                    Trace.TraceError(string.Format("Failed to send mail to manager in MAIL thread. {0}", ex.Message));
                    return;
                }
            }
        }
        /// <summary>
        /// Returns true on every path, so the result does not show whether any send failed. The CSV
        /// path is taken only when CSV is enabled and there is at least one user; otherwise one
        /// HTML report goes to each admin address.
        /// </summary>
        public bool SendMailToAdmins(CTaskInfo ti, ArrayList lstUsers, string body)
        {
            if (ti.BNotifyAdmins)
            {
                if (ti.IsUseCSV && lstUsers.Count > 0)
                {
                    // Handles its own errors, and falls back to mailing an error report when
                    // building or sending the CSV fails.
                    SendCSVReportToAdmins(ti, lstUsers);
                    return true;
                }
                else
                {
                    MailMessage mailMessage = new MailMessage();

                    string subject = CReport.GetMailReport(ti.AdminReportTemplate, true).Subject;
                    mailMessage.Subject = !string.IsNullOrEmpty(subject) ? subject : ResourceStrings.GetLocalizedString59();
                    mailMessage.Subject = mailMessage.Subject.Replace("#SERVER#", HelperFunc.GetManagedObjectName(ti));
                    mailMessage.Subject = mailMessage.Subject.Replace("#DOMAIN#", ti.MPName);

                    mailMessage.IsBodyHtml = true;
                    // A non-empty body argument replaces the generated admin report.
                    mailMessage.Body = body.Length > 0 ? body : CReport.CreateReportBodyForAdmin(ti, lstUsers, _eventWriter);
                

                    foreach (string strAdmin in ti.LstAdminAddrs)
                    {
                        try
                        {
                            // One message object is reused, and clearing To first gives each send
                            // exactly one recipient. Without the clear, earlier admins would get
                            // the mail again on every later send.
                            mailMessage.To.Clear();
                            mailMessage.To.Add(strAdmin);
                            PrivaLio.MailSender mailSender = new PrivaLio.MailSender(ti, mailMessage, Program.SMTPTimeout);
                            mailSender.SmartSendMail();
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Send mail to admin failed!" + ex);
                            _lastError += "Send mail to admin failed!" + ex.Message + Environment.NewLine;
                            _eventWriter.WriteEvent(Ellavan.PEA.Library.Events.Event.GetTargetWarningEvent(ti.StrDomainName, String.Format(Resources.Send_Admin_Mail_Failed, strAdmin), ex));    
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Runs only when BSingleAccountExp is set, and mails only users with an early account
        /// expiry (when TrackExpiringUsers is on) and at least one address. Returns false as soon
        /// as cancellation is seen, true otherwise, including when individual sends failed.
        /// </summary>
        public bool SendMailToUsersWithExpiringAccounts(CTaskInfo ti, List<SUserInfo> lstUsers, string templateFname)
        {
            // Built once and shared by every per-user sender. When BUseAlterFromAddress is set,
            // the sender address is the alternate one.
            PrivaLio.SMTPSettings smtpSettings = new PrivaLio.SMTPSettings()
            {
                SmtpAuth = ti.SmtpAuth,
                SmtpPass = ti.SmtpPass,
                SmtpPort = ti.SmtpPort,
                SmtpServer = ti.SmtpServer,
                SmtpUserName = ti.SmtpUserName,
                SmtpUseSSL = ti.SmtpUseSSL,
                UseSSLImplicit = ti.UseSSLImplicit,
                SmtpUserFrom = ti.BUseAlterFromAddress ? ti.StrAlterFrom : ti.SmtpUserFrom
            };
            

            if (ti.BSingleAccountExp)
            {
                Trace.TraceInformation(Resources.Start_notification_with_expired_user_accounts);

                // The bar is refreshed about every hundredth of the list. For 250 users,
                // updateInterval is 250 / 100 = 2, so updates happen at 2, 4, … and at 250. For 50
                // users the integer result is 0, which is raised to 1 so every user updates.
                int prevValue = 0;
                int updateInterval = 1;

                if (Pbar != null)
                {
                    Pbar.ShowTitle(ResourceStrings.GetLocalizedString65());
                    Pbar.ShowProgress(0, Resources.Start_notification_with_expired_user_accounts);
                    Pbar.min = 0;
                    Pbar.max = lstUsers.Count;

                    // An empty list would make max 0, so it is raised to 1 to give the bar a valid
                    // range.
                    if (Pbar.max < 1)
                        Pbar.max = 1;
                    // Counting continues from the bar's current value, not from zero.
                    prevValue = Pbar.current;
                    updateInterval = Pbar.max / 100;
                    if (updateInterval < 1)
                        updateInterval = 1;
                }
                else
                {
                    Trace.TraceInformation(Resources.Start_notification_with_expired_user_accounts);
                    Trace.TraceInformation(@"SendMailToUsersWithExpiringAccounts: list has {0} user(s).", lstUsers.Count);
                }

                // Pbar.max counts the whole list, but only users passing this filter advance
                // prevValue.
                foreach (var user in lstUsers.Where(x => ti.TrackExpiringUsers && x.AccountExpiresEarly).Where(x => x.SEmail.Length != 0))
                {

                    try
                    {
                        Trace.TraceInformation(@"Send a mail to user '{0}'. Recipient is [{1}].",
                                               user.SAmAccountName, user.Parent);
                        // Throws before any work for this user, and that exception is caught below
                        // by its message.
                        CheckIfCanceled();

                        if (Pbar != null)
                        {
                            prevValue++;
                            if (prevValue % updateInterval == 0 || prevValue == Pbar.max)
                                Pbar.ShowProgress(prevValue,
                                                  String.Format(
                                                      Resources.Send_notification_with_expired_user_accounts_Proceeding_with,
                                                      Pbar.current, Pbar.max));
                        }

                        PrivaLio.MailSender mailSender = new PrivaLio.MailSender(smtpSettings, Program.SMTPTimeout);
                        if (user.SEmail.Length == 0)
                        {
                            throw new Exception("Send Notification.Can not find the mail account!");
                        }
                        else
                        {
                            // With no template file given, the account-expiry template is used.
                            // The current time is passed as the title argument in both branches.
                            if (string.IsNullOrEmpty(templateFname))
                            {
                                var mailMessage = CreateUserMailMessage(ti.AccountExpTemplate, user, ti,
                                                                        DateTime.Now.ToString(CultureInfo.InvariantCulture),
                                                                        true);
                                mailSender.SmartSendMail(mailMessage);
                            }
                            else
                            {
                                var mailMessage = CreateUserMailMessage(templateFname, user, ti,
                                                                      DateTime.Now.ToString(CultureInfo.InvariantCulture),
                                                                      true);
                                mailSender.SmartSendMail(mailMessage);
                            }
                               
                        }
                    }
                    catch (Exception exc)
                    {
                        // Cancellation is recognised only by this exact text, which must match the
                        // message thrown in CheckIfCanceled. If the two differ, a cancel is
                        // treated as an ordinary failure and the loop goes on.
                        string cancelExcMessage = "Operation canceled!";
                        if (exc.Message == cancelExcMessage)
                        {
                            Trace.TraceError(string.Format("Send Notification. Operation canceled.{0}", exc));

                            _lastError += exc.Message;
                            Trace.TraceInformation(@"Operation canceled at Send Notification procedure. {0}. {1}",
                                                   exc.Message, exc.StackTrace);
                            // Users after this one are left unsent.
                            return false;
                        }
                        // Other failures are recorded for this user and the loop continues with
                        // the next one.
                        _lastError += string.Format("Failed to send message to {0}. ({1}).", user.SAmAccountName,
                                                    exc.Message);

                        Trace.TraceError(string.Format("Send Notification. Failed to send mail to user in MAIL thread.{0}", exc));

                        _strSentErrors.Add(string.Format("User {0} notification message send failed. ({1})",
                                                         user.SAmAccountName, exc.Message));
                        _eventWriter.WriteEvent(Ellavan.PEA.Library.Events.Event.GetTargetWarningEvent(ti.StrDomainName, String.Format("Failed to send message to {0}", user.SAmAccountName), exc));    
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Sends email and/or SMS to users not handled by SendMailToUsersWithExpiringAccounts.
        /// Elements of the ArrayList are cast while enumerating, so a non-SUserInfo element throws
        /// outside the per-user try and reaches the caller. Returns false on cancellation, true
        /// otherwise.
        /// </summary>
        public bool SendMailToUsers(CTaskInfo ti, ArrayList lstUsers, string templateFname)
        {
            PrivaLio.SMTPSettings smtpSettings = new PrivaLio.SMTPSettings()
            {
                SmtpAuth = ti.SmtpAuth,
                SmtpPass = ti.SmtpPass,
                SmtpPort = ti.SmtpPort,
                SmtpServer = ti.SmtpServer,
                SmtpUserName = ti.SmtpUserName,
                SmtpUseSSL = ti.SmtpUseSSL,
                UseSSLImplicit = ti.UseSSLImplicit,
                SmtpUserFrom = ti.BUseAlterFromAddress ? ti.StrAlterFrom : ti.SmtpUserFrom
            };


            if (ti.BNotifyUser || ti.SendSms)
            {
                int prevValue = 0;
                int updateInterval = 1;

                if (Pbar != null)
                {
                    Pbar.ShowTitle(ResourceStrings.GetLocalizedString65());
                    Pbar.ShowProgress(0, Resources.Start_notification_with_expired_user_accounts);
                    Pbar.min = 0;
                    Pbar.max = lstUsers.Count;

                    if (Pbar.max < 1)
                        Pbar.max = 1;
                    prevValue = Pbar.current;
                    updateInterval = Pbar.max / 100;
                    if (updateInterval < 1)
                        updateInterval = 1;
                }
                else
                {
                    Trace.TraceInformation(Resources.Start_notification_with_expired_user_accounts);
                    Trace.TraceInformation(@"SendMailToUsersWithExpiringAccounts: list has {0} user(s).", lstUsers.Count);
                }

                // This filter is the complement of the one in the expiring-accounts method. With
                // TrackExpiringUsers off, every user is handled here; with it on, users with
                // AccountExpiresEarly are left to the other method.
                foreach (var user in lstUsers.Cast<SUserInfo>().Where(x => !ti.TrackExpiringUsers || !x.AccountExpiresEarly))
                {

                    try
                    {
                        Trace.TraceInformation(@"Send a mail to user '{0}'. Recipient is [{1}].", user.SAmAccountName, user.Parent);
                        CheckIfCanceled();

                        if (Pbar != null)
                        {
                            prevValue++;
                            if (prevValue % updateInterval == 0 || prevValue == Pbar.max)
                                Pbar.ShowProgress(prevValue,
                                                  String.Format(
                                                                Resources.Send_notification_with_expired_user_accounts_Proceeding_with,
                                                                Pbar.current, Pbar.max));
                        }

                        PrivaLio.MailSender mailSender = new PrivaLio.MailSender(smtpSettings, Program.SMTPTimeout);

                        // SMS is sent before email and only in the full version. Both helpers
                        // catch their own exceptions, so one failing does not stop the other. The
                        // catch below sees errors raised outside them, such as the cancel
                        // exception.
                        if (ti.SendSms && Program.MbFullVersion)
                            SendSms(ti, templateFname, user, mailSender);

                                
                        if (ti.BNotifyUser)
                            SendEmail(ti, templateFname, user, mailSender);

                    }
                    catch (Exception exc)
                    {
                        string cancelExcMessage = "Operation canceled!";
                        if (exc.Message == cancelExcMessage)
                        {
                            Trace.TraceError(string.Format("Send Notification. Operation canceled.{0}", exc));

                            // A cancel is also recorded in LastError under the user who was
                            // current when it happened.
                            _lastError += string.Format("Failed to send message to {0}. ({1}).{2}", user.SAmAccountName, exc.Message, Environment.NewLine);
                            Trace.TraceInformation(exc + ". " + exc.StackTrace);
                            return false;
                        }
                        Trace.TraceError(string.Format("Send Notification. Failed to send mail to user in MAIL thread.{0}", exc));

                        _strSentErrors.Add(string.Format("User {0} notification message send failed. ({1})", user.SAmAccountName, exc.Message));
                        _eventWriter.WriteEvent(Ellavan.PEA.Library.Events.Event.GetTargetWarningEvent(ti.StrDomainName, String.Format("Failed to send message to {0}", user.SAmAccountName), exc));
                    }
                }
            }
            return true;
        }

        #region Internal methods
        /// <summary>
        /// File.Delete does not throw for a missing file. Other failures, such as a locked file,
        /// are only traced.
        /// </summary>
        private static void TryDeleteFile(string fPath)
        {
            try
            {
                File.Delete(fPath);
            }
            catch (Exception ex)
            {
                string msg = string.Format("The file {0} can not be deleted!{1}", fPath, ex);             
                Trace.TraceError(msg);
            }
        }


        /// <summary>
        /// Fills "#TXTADDR(key)#" placeholders from MProps, then CustomProperties, then
        /// CustomParentProperties, and finally "#USERNAME#". For a key present in more than one
        /// source, the earliest source wins, because its replacement removes the placeholder.
        /// Example: "Hi #TXTADDR(givenName)#" with givenName mapped to "Ann" becomes "Hi Ann".
        /// </summary>
        private static string AddUserToReport(string report, SUserInfo user)
        {
            string tmp = report;
            if (user.MProps != null)
            {
                // Each value goes through ToString, so a null value in MProps throws
                // NullReferenceException.
                tmp = user.MProps.Cast<DictionaryEntry>()
                    .Aggregate(tmp, (current, entry) => current.Replace("#TXTADDR(" + entry.Key + ")#", entry.Value.ToString()));
            }
            if (user.CustomProperties != null)
            {
                tmp = user.CustomProperties.Aggregate(tmp, (current, entry) => current.Replace("#TXTADDR(" + entry.Key + ")#", entry.Value));
            }
            if (user.CustomParentProperties != null)
            {
                tmp = user.CustomParentProperties.Aggregate(tmp, (current, entry) => current.Replace("#TXTADDR(" + entry.Key + ")#", entry.Value));
            }

            tmp = tmp.Replace("#USERNAME#", user.SAmAccountName);

            return tmp;
        }

        /// <summary>
        /// Uses the template header, or a localized default when it is empty. "#SERVER#" is filled
        /// from AD_Utils.GetServer before the user placeholders, and the remove-line marker is then
        /// deleted from the result.
        /// </summary>
        private static string CreateUserReport(SUserInfo user, CustomMailReportPen ctp)
        {
            string body = AddUserToReport((string.IsNullOrEmpty(ctp.Header) ? ResourceStrings.GetLocalizedString58() : ctp.Header).Replace("#SERVER#", AD_Utils.GetServer()), user)
                .Replace(@"#SPLIT#!{remove-line}", "");
            return body;
        }


        /// <summary>
        /// User placeholders are filled before "#SERVER#" and "#DOMAIN#". In the subject,
        /// "#SERVER#" comes from HelperFunc.GetManagedObjectName, not from AD_Utils.GetServer as in
        /// the body.
        /// </summary>
        private static void SetSubject(SUserInfo user, CTaskInfo ti, CustomMailReportPen ctp, MailMessage ret)
        {
            string subject = string.IsNullOrEmpty(ctp.Subject) ? ResourceStrings.GetLocalizedString60() : ctp.Subject;
            subject = AddUserToReport(subject, user);
            ret.Subject = subject.Replace("#SERVER#", HelperFunc.GetManagedObjectName(ti));
            ret.Subject = ret.Subject.Replace("#DOMAIN#", ti.MPName);
        }

        /// <summary>
        /// - check for isNotSms
        /// - add user to recepient
        /// </summary>
        /// <param name="user">User</param>
        /// <param name="isNotSms">Is Not Sms</param>
        /// <param name="ret">MailMessage</param>
        /// <exception cref="Exception"> Can not find the mail account for this user</exception>
        private static void AddRecepientToUser(SUserInfo user, bool isNotSms, MailMessage ret)
        {
            // For email, every address in SEmail is tried, and invalid ones are skipped with a
            // warning, so the message can end up with no recipients. For SMS, the single
            // property-based address is used; when it is missing, a console run continues with no
            // recipient and any other run throws.
            if (isNotSms)
            {
                foreach (string t in user.SEmail)
                {
                    try
                    {
                        ret.To.Add(t);
                    }
                    catch (Exception)
                    {
                        Trace.TraceWarning("User {0} email address '{1}' is not valid", user.SAmAccountName, t);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(user.EmailNameFromProperty))
                {
                    ret.To.Add(user.EmailNameFromProperty);
                }
                else
                {
                    if (!Program.IsConsoleRun)
                    {
                        throw new Exception("Can not find the mail account for this user");
                    }
                }
            }
        }

        /// <summary>
        /// Finds img tags whose src does not start with "http" and whose quoted value ends with a
        /// "#&lt;digit&gt;)" marker. Group 1 is the src value before that marker and is treated as
        /// a local file path.
        /// </summary>
        private static IEnumerable<LinkedResource> HandlingImagesAccordingToRTF(ref string output)
        {
            
            Match m;
            string extension;
            var imagesList = new List<LinkedResource>();
            var temp = output;
            // Null or empty input returns an empty list and leaves output unchanged.
            if (String.IsNullOrEmpty(output))
                return imagesList;
            try
            {
                var regex = new Regex(@"<img[^>]+src=""((?!http).+?)(#\d\)"")[^>]+>");
                var match = regex.Match(output);
                for (m = match; m.Success; m = m.NextMatch())
                {
                    if (m.Groups.Count <= 1) continue;
                    string fullFileName = m.Groups[1].Value;
                    extension = Path.GetExtension(fullFileName);
                    // Tags whose file is missing, or whose extension is not bmp, gif, jpg, jpeg or
                    // png, are left as they are.
                    if (!File.Exists(fullFileName)) continue;
                    if (!extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase) && 
                        !extension.Equals(".gif", StringComparison.OrdinalIgnoreCase) && 
                        !extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) && 
                        !extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) && 
                        !extension.Equals(".png", StringComparison.OrdinalIgnoreCase)) continue;
                    var myImage = new LinkedResource(fullFileName);
                    // Format "N" gives 32 hex digits without hyphens, used as the Content-ID.
                    myImage.ContentId = Guid.NewGuid().ToString("N");
                    imagesList.Add(myImage);
                    temp = temp.Replace(string.Format("File:///{0}", fullFileName), string.Format("cid:{0}", myImage.ContentId));                   
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                temp = output;
                imagesList.Clear();
            }
            // output is assigned only here, after all replacements or the rollback.
            output = temp;
            return imagesList;
        }

        /// <summary>
        /// Writes the CSV to a file named by a localized string, builds the rows with
        /// ReportDirector using the admin template's custom properties, mails it as an attachment,
        /// then deletes the file. When an exception escapes, the file is not deleted and an error
        /// report is mailed to the admins instead.
        /// </summary>
        private void SendCSVReportToAdmins(CTaskInfo ti, ArrayList users)
        {
           
            string csvFilename = ResourceStrings.GetLocalizedString05();
            try
            {
                using (var fwriter = new CsvFile(csvFilename))
                {

                   CSVReportBuilder builder = new CSVReportBuilder(fwriter);                
                     CustomMailReportPen customMailReportPen = CReport.GetMailReport(ti.AdminReportTemplate, true);
                    ReportDirector.Construct(ti, builder, users, customMailReportPen.CustomProperties);
                    Attachment attachment = null;

                     // The finally block disposes the attachment even when building or sending
                     // fails, which releases its hold on the report before the writer is disposed
                     // and the file deleted.
                     try{
                      
                    MailMessage mailMessage = CreateMailMessageForReport(ti, builder, out attachment);

                    SendMailMessageToAdmins(mailMessage, ti);
                     }
                    
                     finally
                       {
                         if (attachment != null)
                           attachment.Dispose();
                       }
                }
                // Runs after the using block has closed the writer.
                TryDeleteFile(csvFilename);
            }
            catch (Exception csvEx)
            {
                Trace.TraceError(string.Format("Csv file error {0}",csvEx));
                SendErrorReportToAdmins(ti, csvEx);
            }
        }

        /// <summary>
        /// The error report shares the admin subject rules, but its body comes only from the
        /// exception message.
        /// </summary>
        private void SendErrorReportToAdmins(CTaskInfo ti, Exception error)
        {
            MailMessage mailMessage = CreateMailMessageForErrorReport(ti, error); 
            SendMailMessageToAdmins(mailMessage, ti);
        }


        /// <summary>
        /// sending mail to ti.LstAdminAddrs
        /// </summary>
        /// <param name="mailMessage">mail mesage</param>
        /// <param name="ti">task info, with LstAdminAddrs</param>
        private void SendMailMessageToAdmins(MailMessage mailMessage, CTaskInfo ti)
        {
            // Reuses the same message for every admin, clearing To before each send. Per-address
            // failures are recorded and the loop continues, and the closing trace line is written
            // even when sends failed.
            Trace.TraceInformation("Send csv report to admins {0}",ti.LstAdminAddrs.Count);
            foreach ( string strAdmin in ti.LstAdminAddrs )
            {
                mailMessage.To.Clear();
                mailMessage.To.Add(strAdmin);
                try 
                {
                    PrivaLio.MailSender mailSender = new PrivaLio.MailSender(ti, mailMessage, Program.SMTPTimeout);
                    mailSender.SmartSendMail();
                }
                catch ( Exception ex )
                {
                    Trace.TraceError(string.Format("Send csv report to admins failed.{0}",ex));
                    _lastError += string.Format("Send csv report to admins failed.{0}{1}", ex.Message, Environment.NewLine);
                    _eventWriter.WriteEvent(Ellavan.PEA.Library.Events.Event.GetTargetWarningEvent(ti.StrDomainName, String.Format("Failed to send mail to {0}", strAdmin), ex));
                }
            }
            Trace.TraceInformation("Send csv report to admins success");
        }

        /// <summary>
        /// The attachment is handed back through the out parameter so the caller can dispose it in
        /// its finally block.
        /// </summary>
        private MailMessage CreateMailMessageForReport(CTaskInfo ti, CSVReportBuilder builder, out Attachment attachment)
        {
            var mailMessage = new MailMessage();
            
            // The template is read only for its subject, with a localized default when the subject
            // is empty.
            CustomMailReportPen mailPen = CReport.GetMailReport(ti.AdminReportTemplate, true);
            attachment = new Attachment(builder.GetReport());
            mailMessage.Attachments.Add(attachment);
            mailMessage.Body = CreateBodyForMailMessage(ti);
            mailMessage.IsBodyHtml = true;
            mailMessage.Subject = string.IsNullOrEmpty(mailPen.Subject) ? ResourceStrings.GetLocalizedString59() : mailPen.Subject;
            mailMessage.Subject = mailMessage.Subject.Replace("#SERVER#", HelperFunc.GetManagedObjectName(ti));
            mailMessage.Subject = mailMessage.Subject.Replace("#DOMAIN#", ti.MPName);
            return mailMessage;
        }

        private MailMessage CreateMailMessageForErrorReport(CTaskInfo ti, Exception error)
        {
            var mailMessage = new MailMessage();
            CustomMailReportPen mailPen = CReport.GetMailReport(ti.AdminReportTemplate, true);
            mailMessage.Body = CreateBodyForMailMessage(error.Message);
            mailMessage.IsBodyHtml = true;
            mailMessage.Subject = string.IsNullOrEmpty(mailPen.Subject) ? ResourceStrings.GetLocalizedString59() : mailPen.Subject;
            mailMessage.Subject = mailMessage.Subject.Replace("#SERVER#", HelperFunc.GetManagedObjectName(ti));
            mailMessage.Subject = mailMessage.Subject.Replace("#DOMAIN#", ti.MPName);
            return mailMessage;
        }

        /// <summary>
        /// Passes the errors collected so far into the CSV admin body, so this body depends on the
        /// earlier user and manager sends.
        /// </summary>
        private string CreateBodyForMailMessage(CTaskInfo ti)
        {
            return CReport.CreateReportBodyForCsvAdmin(ti, StrSentErrors.ToArray());
        }
       
        /// <summary>
        /// Overload chosen by argument type: a string argument selects the error body instead of
        /// the report body.
        /// </summary>
        private string CreateBodyForMailMessage(string errorMessage)
        {
            return CReport.CreateErrorReportBodyForCsvAdmin(errorMessage);
        }
                    
        /// <summary>
        /// Chooses the user's email template by days to expiry and sends it with the given sender.
        /// All exceptions, including the one thrown for a missing address in a console run, are
        /// caught here and recorded as a failure for this user.
        /// </summary>
        private void SendEmail(CTaskInfo ti, string templateFname, SUserInfo userInfo, PrivaLio.MailSender mailSender)
        {
            try
            {
                // A user with no address is skipped silently outside a console run. In a console
                // run the throw below is caught by this method's own catch and recorded.
                if (userInfo.SEmail.Length == 0)
                {
                    string strMsg = ("Send Notification.Can not find the email account for this user [{0}].");
                    Trace.TraceWarning(strMsg, new object[] { userInfo.SAmAccountName });
                    if (Program.IsConsoleRun)
                    {
                        throw new Exception("Can not find the mail account!");
                    }
                    return;
                }
                if (string.IsNullOrEmpty(templateFname))
                {
                    MailMessage msg;
                    // Single-expiry mode uses template 0 when the user is within the first
                    // threshold. Example: thresholds {14, 7, 3} and 10 days left gives 14 >= 10,
                    // so UserReportTemplates[0] is used.
                    if (ti.BSingleUsrExp && ti.NDayExpPeriodNotify[0] >= userInfo.NDaysToExp)
                    {
                        string path = ti.UserReportTemplates[0];
                        SUserInfo user = userInfo;
                        CTaskInfo taskInfo = ti;
                        const bool isNotSms = true;
                        MailMessage mailMessage = CreateUserMailMessage(path, user, taskInfo,
                                                                              DateTime.Now.ToString(CultureInfo.InvariantCulture),
                                                                              isNotSms);
                        mailSender.SmartSendMail(mailMessage);
                    }
                    else
                    {
                        // Otherwise it looks for an exact match from index 1 onward; IndexOf
                        // returns -1 when there is none. With thresholds {14, 7, 3}, 7 days left
                        // gives index 1 and UserReportTemplates[1]; 20 days left matches nothing
                        // and the user is skipped. This search also runs in single-expiry mode
                        // when the first threshold is not met.
                        int index = Array.IndexOf(ti.NDayExpPeriodNotify, userInfo.NDaysToExp, 1);
                        if (index > 0)
                        {
                            if (ti.NDayExpPeriodNotify[index] >= userInfo.NDaysToExp)
                            {
                                msg = CreateUserMailMessage(ti.UserReportTemplates[index], userInfo, ti,
                                                                      DateTime.Now.ToString(CultureInfo.InvariantCulture),
                                                                      true);
                                mailSender.SmartSendMail(msg);
                            }
                        }
                        else
                        {
                            Trace.TraceInformation("Notification for user " + userInfo.SAmAccountName +
                                        " was not sent because his password/account doesn't match any notify interval");
                        }
                    }
                }
                else
                {
                    // An explicit template file overrides the day-based choice and is always sent.
                    MailMessage msg = CreateUserMailMessage(templateFname, userInfo, ti,
                                                                      DateTime.Now.ToString(CultureInfo.InvariantCulture),
                                                                      true);
                    mailSender.SmartSendMail(msg);
                }
            }
            catch (Exception ex)
            {
                _lastError += string.Format("Failed to send message to {0}. ({1}).{2}", userInfo.SAmAccountName, ex.Message, Environment.NewLine);
                _strSentErrors.Add(string.Format("User {0} notification message send failed. ({1})", userInfo.SAmAccountName, ex.Message));
                _eventWriter.WriteEvent(Ellavan.PEA.Library.Events.Event.GetTargetWarningEvent(ti.StrDomainName, String.Format("Failed to send message to {0}", userInfo.SAmAccountName), ex));
            }
        }
     /// <summary>
     /// The SMS counterpart of SendEmail. It sends to the address from the configured property,
     /// using the SMS thresholds and templates and plain-text bodies. In single-expiry mode, a user
     /// beyond the first threshold gets no SMS and no trace line, because the exact-match search
     /// runs only when single-expiry mode is off.
     /// </summary>
     private void SendSms(CTaskInfo ti, string templateFname, SUserInfo userInfo, PrivaLio.MailSender mailSender)
     {
         try
         {
             if (string.IsNullOrEmpty(userInfo.EmailNameFromProperty))
             {
                 string message = "Can not find the mail account for name field" + ti.StrPropertyForEmailAdress + "!";
                 Trace.TraceWarning(message);
                 _lastError += "Send Notification.Can not find mail account for this user [" + userInfo.SAmAccountName + "]." + message + Environment.NewLine;
                 if (Program.IsConsoleRun)
                 {
                     // Caught by this method's own catch, so in a console run the failure is
                     // appended to LastError twice: once above and once in the catch.
                     throw new Exception(message);
                 }
                 return;
             }
             if (string.IsNullOrEmpty(templateFname))
             {
                 MailMessage msg;
                 if (ti.BSmsSingleUsrExp && ti.NSmsDayExpPeriodNotify[0] >= userInfo.NDaysToExp)
                 {
                     const bool isNotSms = false;
                     // An empty title and isNotSms false give a plain-text body addressed to
                     // EmailNameFromProperty.
                     msg = CreateUserMailMessage(ti.UserSmsReportTemplates[0], userInfo, ti, string.Empty, isNotSms);
                     mailSender.SmartSendMail(msg);
                 }
                 else if (!ti.BSmsSingleUsrExp)
                 {
                     // Index 0 is excluded from the search, so the first SMS template is reached
                     // only through the single-expiry rule.
                     int index = Array.IndexOf(ti.NSmsDayExpPeriodNotify, userInfo.NDaysToExp, 1);
                     if (index > 0)
                     {
                         if (ti.NSmsDayExpPeriodNotify[index] >= userInfo.NDaysToExp)
                         {
                             msg = CreateUserMailMessage(ti.UserSmsReportTemplates[index], userInfo, ti, string.Empty, false);
      
                            mailSender.SmartSendMail(msg);
                         }
                     }
                     else
                     {
                                    Trace.TraceInformation("Sending notification for user {0} was skipped since his password/account doesn't math any notify interval!", userInfo.SAmAccountName);
                     }
                 }
             }
             else
             {
                 MailMessage msg = CreateUserMailMessage(templateFname, userInfo, ti, string.Empty, false);
                 mailSender.SmartSendMail(msg);
             }
         }
         catch (Exception ex)
         {
             // The same cancel text check as in the user loops. A cancel is logged and returns
             // without adding to StrSentErrors or writing an event.
             if (ex.Message == "Operation canceled!")
             {
                 Trace.TraceError(string.Format("Send Notification. Failed to send mail to user in MAIL thread.{0}", ex));
                 _lastError += string.Format("SMS notification canceled. ({0}).{1}", ex.Message, Environment.NewLine);
                 Trace.TraceInformation(@"Operation canceled at Send Notification procedure. {0}. {1}", ex.Message, ex.StackTrace);
                 return;
             }
             Trace.TraceError(string.Format("Send Notification. Failed to send mail to user in MAIL thread.{0}", ex));
             _lastError += string.Format("User {0} SMS notification message send failed. ({1})", userInfo.SAmAccountName, ex.Message);
             _strSentErrors.Add(string.Format("User {0} SMS notification message send failed. ({1})", userInfo.SAmAccountName, ex.Message));
             _eventWriter.WriteEvent(Ellavan.PEA.Library.Events.Event.GetTargetWarningEvent(ti.StrDomainName, String.Format("Failed to send SMS message to {0}", userInfo.SAmAccountName), ex));
         }
     }

        /// <summary>
        /// если отмена
        /// - ничего не вернет а выкинет exception
        /// </summary>
     private void CheckIfCanceled()
     {   
         // Callers compare the exception message with this exact text, so changing it breaks their
         // cancel detection.
         if (IsCanceled)
             throw new ApplicationException("Operation canceled!");
     }
     #endregion
    }
}
