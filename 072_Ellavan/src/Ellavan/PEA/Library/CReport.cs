/*
 * Builds HTML e-mail bodies for administrator and manager reports. The CreateReportBody entry
 * points load a template through GetMailReport and choose a summary text. They can also render a
 * user table with GetFormattedTable and GetUserStringInReport. Everything then goes to GetReport,
 * which wraps it in styles, GetHeader output and fixed resource blocks. A registry flag, read once
 * and cached, hides the product block and computer line from reports not addressed to the admin.
 * Most entry points trace a failure and return its message as the body rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.DirectoryServices;
using System.Globalization;
using Ellavan.PEA.Library.Events;

namespace Ellavan.PEA.Library
{

    public static class CReport
    {      

        /// <summary>
        /// Null means the registry has not been read yet; after the first read the cached value is
        /// reused for the rest of the process.
        /// </summary>
        private static bool? _isAuditorCoreMessagesInsteadPwcMessagesIn;
        private static bool IsAuditorCoreMessagesInsteadPwcMessagesIn
        {
            get
            {
                if (_isAuditorCoreMessagesInsteadPwcMessagesIn == null)
                {
                    // True only when the registry value's text parses as a non-zero integer. A
                    // null value, non-integer text or 0 all give false.
                    _isAuditorCoreMessagesInsteadPwcMessagesIn = int.TryParse(HelperFunc.GetRegistryValue(Strings.AuditorCoreMessagesInsteadPwc)?.ToString(), out var outValue) 
                                           && outValue != 0;

                    // Traced only once, because the field is no longer null on later calls.
                    System.Diagnostics.Trace.TraceInformation($"IsAuditorCoreMessagesInsteadPwcMessagesIn = {_isAuditorCoreMessagesInsteadPwcMessagesIn}");
                }

                return _isAuditorCoreMessagesInsteadPwcMessagesIn.Value;
            }
        }



        /// <summary>
        /// The template file is read only in the full version and only when it exists. Otherwise an
        /// empty template text is used, and adminEmail is passed on either way.
        /// </summary>
        public static CustomMailReportPen GetMailReport(string templatePath, bool adminEmail)
        {            
            if (Program.MbFullVersion && File.Exists(templatePath))
            {
                return new CustomMailReportPen(File.ReadAllText(templatePath), adminEmail);
            }
            else
            {
                return new CustomMailReportPen(string.Empty, adminEmail);
            }
        }

        public static string CreateReportBodyForManager(CTaskInfo ti, ArrayList lstUsers, IEventWriter eventWriter)
        {
            try
            {
                CustomMailReportPen report = CReport.GetMailReport(ti.ManagerReportTemplate, true);
                // Starts as "any users at all". In managers-only-about-accounts mode it narrows to
                // users whose account expires early while expiry tracking is on. The same test
                // filters the table rows in GetFormattedTable.
                bool bHasColorBlindUser = (lstUsers.Count > 0);
                if (ti.BNotifyManagersOnlyAboutAccounts)
                    bHasColorBlindUser = lstUsers
                    .Cast<SUserInfo>()
                    .Any(x => ti.TrackExpiringUsers && x.AccountExpiresEarly);


                // Negated so that the "no users" summary and the missing table always agree. For
                // example, three users, none expiring early, in accounts-only mode give the
                // no-users text and no table.
                string sMainReport = GetManagerSummaryDescription(ti, !bHasColorBlindUser, eventWriter);
                string sFormattedTable = bHasColorBlindUser ?
                    GetFormattedTable(ti, report, lstUsers, ti.StrPropertyForEmailAdress, false) : null;
                // A null table is skipped by GetReport. Passing Manager lets the template header
                // appear as an e-mail line in GetHeader.
                return GetReport(sMainReport, sFormattedTable, report.Header, ReportTo.Manager);
            }
            catch (Exception ex)
            {
                // The error text, formatted with the exception message and stack trace, becomes
                // the report body, so callers get a string instead of an exception.
                string sMsg = string.Format(ResourceStrings.GetLocalizedString44(), ex.Message, ex.StackTrace);
                System.Diagnostics.Trace.TraceWarning(sMsg);
                return sMsg;
            }
        }

        /// <summary>
        /// Assembles the full HTML document in a fixed order: style block, header table from
        /// GetHeader, optional user table, optional computer line, then closing resource blocks. An
        /// empty or null formattedTable adds nothing.
        /// </summary>
        public static string GetReport(string summaryDescription, string formattedTable, string headerEmail, ReportTo reportTo)
        {
            
            StringBuilder report = new System.Text.StringBuilder(1024);
            report.AppendLine( "<html><body>" );
            report.AppendLine( "<style type=\"text/css\">" );
            report.AppendLine( string.Format(ResourceStrings.GetLocalizedString33(), ResourceStrings.GetLocalizedString34()) );
            report.AppendLine(ResourceStrings.GetLocalizedString28());
            report.AppendLine( "table {background-color: #cad5f6} " );
            report.AppendLine( "</style>");
            report.AppendLine( ResourceStringLoader.GetString(1030554794) );
            report.AppendLine( GetHeader( summaryDescription, headerEmail, reportTo ) );
            report.AppendLine( "</span>" );
            report.AppendLine( "</div>" );
            report.AppendLine( "<span style=\"color: #000000;background-color: #ffffff\">" );
            if (!string.IsNullOrEmpty(formattedTable))
                report.AppendLine(formattedTable);
            // The computer name line is shown unless the registry flag is set. Admin reports show
            // it regardless of the flag.
            if (!IsAuditorCoreMessagesInsteadPwcMessagesIn || reportTo == ReportTo.Admin)
                report.AppendLine(string.Format(ResourceStrings.GetLocalizedString15(), GetComputer()));
            report.AppendLine( ResourceStringLoader.GetString(1030554743) );
            report.AppendLine( ResourceStringLoader.GetString(1030554694) );
            report.AppendLine( "</table>" );
            report.AppendLine( ResourceStringLoader.GetString(1030554660) );
            report.AppendLine( ResourceStringLoader.GetString(1030554677) );
            report.AppendLine( ResourceStringLoader.GetString(1030554630) );
            return report.ToString();
        }

        public static string GetDaysString(int evalDaysLeft)
        {
            // Invariant culture keeps the digits unlocalized; for example, 3 is inserted as "3".
            return string.Format(ResourceStrings.GetLocalizedString25(), evalDaysLeft.ToString(CultureInfo.InvariantCulture));
        }

        public static string CreateReportBodyForAdmin(CTaskInfo ti, ArrayList lstUsers, IEventWriter eventWriter)
        {
            try
            {
                CustomMailReportPen report = CReport.GetMailReport(ti.AdminReportTemplate, true);
                // With an empty user list the admin gets the no-users summary and no table.
                string sMainReportForAdmin = GetAdminSummaryDescription(ti, lstUsers.Count == 0, eventWriter );
                string sFormattedTable = null;
                if (lstUsers.Count > 0)
                    sFormattedTable = GetFormattedTable(ti, report, lstUsers, ti.StrPropertyForEmailAdress, true);
                string sReportString = GetReport( sMainReportForAdmin, sFormattedTable, report.Header, ReportTo.Admin );

                return sReportString;
            }
            catch (Exception ex)
            {
                string sMsg = string.Format(ResourceStrings.GetLocalizedString44(), ex.Message, ex.StackTrace);
                System.Diagnostics.Trace.TraceWarning(sMsg);
                return sMsg;
            }
        }

        public static string GetFormattedTable(CTaskInfo taskInfo, CustomMailReportPen report, ArrayList users, string emailProperty, bool isAdminTable)
        {
            StringBuilder table = new StringBuilder();
            // Sorts the caller's ArrayList in place, so the caller sees the new order after this
            // returns.
            users.Sort(new PenObjectComparer());
            table.AppendLine("<table border=\"1\" cellspacing=\"0\" width=\"80%\" align=\"center\">");
            table.AppendLine(ResourceStringLoader.GetString(1030555096));
            // Header cells come from CustomProperties.Values. GetUserStringInReport emits exactly
            // one cell per key of the same dictionary, so every row has as many cells as this
            // header.
            foreach (string caption in report.CustomProperties.Values)
            {
                table.AppendLine(string.Format(ResourceStrings.GetLocalizedString29(), caption));
            }

            table.AppendLine("</tr>");
            foreach (SUserInfo userInfo in users)
            {
                // Admin tables list every user. Manager tables skip users only in accounts-only
                // mode when the account is not expiring early under tracking.
                if (isAdminTable || !taskInfo.BNotifyManagersOnlyAboutAccounts
                    || (taskInfo.TrackExpiringUsers && userInfo.AccountExpiresEarly))
                {
                    table.AppendLine(ResourceStringLoader.GetString(1030555096));
                    table.AppendLine(GetUserStringInReport(taskInfo, userInfo, report.CustomProperties.Keys, emailProperty));
                    table.AppendLine("</tr>");
                }
            }

            table.AppendLine("</table>");
            return table.ToString();
        }

        public static string GetManagerSummaryDescription(CTaskInfo taskInfo, bool isNoUsersFound, IEventWriter eventWriter)
        {
            StringBuilder summaryDescription = new StringBuilder();
            // Picks one of four texts from two inputs: whether users were found, and whether
            // managers are told only about accounts.
            if( isNoUsersFound )
                summaryDescription.Append( taskInfo.BNotifyManagersOnlyAboutAccounts ? ResourceStrings.GetLocalizedString27() : ResourceStrings.GetLocalizedString26() );                
            else
                summaryDescription.Append( taskInfo.BNotifyManagersOnlyAboutAccounts ? ResourceStrings.GetLocalizedString31() : ResourceStrings.GetLocalizedString32() );
            return summaryDescription.ToString();
        }

        public static string GetAdminSummaryDescription(CTaskInfo taskInfo, bool isNoUsersFound, IEventWriter eventWriter)
        {
            StringBuilder summaryDescription = new StringBuilder();
            // Errors take precedence over warnings. When both occurred, the red font and the error
            // description are used.
            if (eventWriter.WasErrors || eventWriter.WasWarnings)
            {
                string typeEvent = eventWriter.WasErrors ? "<font color=#FF0000  >" : "<font color=#FFD700  >";
                string typeDescription = eventWriter.WasErrors ? ResourceStringLoader.GetString(1030555003) : ResourceStringLoader.GetString(1030554986); 
                
                summaryDescription.Append(string.Format(ResourceStrings.GetLocalizedString23(), typeEvent, typeDescription));
            }

            // Appended after any error or warning line, so the event notice always comes first.
            summaryDescription.Append( isNoUsersFound ? ResourceStrings.GetLocalizedString26() : ResourceStrings.GetLocalizedString32() );                
            return summaryDescription.ToString();
        }

        public static string GetComputer()
        {
            return HelperFunc.GetLocalFqdn();
        }

        public static string CreateErrorReportBodyForCsvAdmin(string error)
        {
            string str;
            try
            {
                // The error text is the only content: no table and no header e-mail. It is sent as
                // Admin, so the product block and computer line are always included.
                var report = GetReport(string.Format(ResourceStrings.GetLocalizedString04(), error), null, null, ReportTo.Admin);
                return report;
            }
            catch (Exception ex)
            {
                // The stack trace is replaced by an empty string here, unlike the manager and
                // admin bodies.
                string sMsg = string.Format(ResourceStrings.GetLocalizedString44(), ex.Message, string.Empty);
                System.Diagnostics.Trace.TraceWarning(sMsg);
                str = sMsg;
            }
            return str;
        }

        public static string CreateReportBodyForCsvAdmin(CTaskInfo ti, string[] fails)
        {
            string str;
            try
            {
                var report = GetReport(ResourceStrings.GetLocalizedString03(), null, null, ReportTo.Admin);
                return report;
            }
            catch (Exception ex)
            {
                string sMsg = string.Format(ResourceStrings.GetLocalizedString44(), ex.Message, string.Empty);
                System.Diagnostics.Trace.TraceWarning(sMsg);
                str = sMsg;
            }
            return str;
        }

        public static string CreateReportBodyError()
        {
            // The computer name is passed as a third format argument, alongside the red font and
            // the error description.
            string sMainReport = string.Format(ResourceStrings.GetLocalizedString23(), "<font color=#FF0000  >", ResourceStringLoader.GetString(1030555003), GetComputer());
            // No header e-mail is given, so GetHeader adds no e-mail row even though the target is
            // Manager.
            string sReportString = GetReport(sMainReport, null, null, ReportTo.Manager );
            return sReportString;
        }
        
       /// <summary>
       /// Produces one table cell per property name, in the order given. There are special cases
       /// for the e-mail and password-expiry names, and parent properties are selected by prefix.
       /// All values taken from the user are HTML-encoded before insertion.
       /// </summary>
       private static string GetUserStringInReport(CTaskInfo taskInfo, SUserInfo userInfo, IEnumerable<string> customProperties, string emailProperty)
        {
            StringBuilder cells = new StringBuilder();
            foreach (string propertyName in customProperties)
            {
                if (propertyName.Equals(Strings.PwcEmailRequest, StringComparison.OrdinalIgnoreCase))
                {
                    string emailText = string.Empty;
                    if (userInfo.SEmail.Length != 0)
                    {
                        // Folds each encoded address into the text built so far, passing the
                        // accumulated text as the first format argument. Each address therefore
                        // wraps or extends the previous result, in array order.
                        emailText = userInfo.SEmail.Aggregate(emailText, (current, x) => string.Format(Strings.TableTDWithMailHyperlink, current, string.Format(Strings.TableTDMouseOverTextMail, System.Net.WebUtility.HtmlEncode(x))));
                        // An address taken from the configured property is added after the
                        // directory addresses, labelled with the property name.
                        if (!string.IsNullOrEmpty(userInfo.EmailNameFromProperty))
                        {
                            emailText += string.Format(Strings.EmailAdressFromProperty, emailProperty);
                            emailText += string.Format(Strings.TableTDMouseOverTextMail, System.Net.WebUtility.HtmlEncode(userInfo.EmailNameFromProperty));
                        }
                    }
                    else if (!string.IsNullOrEmpty(userInfo.EmailNameFromProperty))
                    {
                        emailText += string.Format(Strings.EmailAdressFromProperty, emailProperty);
                        emailText += string.Format(Strings.TableTDMouseOverTextMail, System.Net.WebUtility.HtmlEncode(userInfo.EmailNameFromProperty));
                    }
                    else
                    {
                        // Used only when there are neither addresses nor a property-derived name.
                        emailText = Strings.MailNotSpecifiedTextTd;
                    }
                    cells.AppendLine(string.Format(ResourceStrings.GetLocalizedString30(), emailText));
                    continue;
                }
                // Unlike the other name checks, this comparison is ordinal and case-sensitive.
                if (propertyName.Equals(Strings.PwcPasswordExp))
                {
                    string daysText = Strings.DAYS + (userInfo.BPwsdNwrExpires ? Strings.PasswordNwrExpiresWarning : string.Empty);
                    // An account expiring early under tracking replaces the days text with the
                    // account-expiry message. The day count is still shown in both cases.
                    bool bAcountWillBeExpire = taskInfo.TrackExpiringUsers && userInfo.AccountExpiresEarly;
                    string daysCell = string.Format(Strings.StrNDaysToExp_Const, userInfo.NDaysToExp, (bAcountWillBeExpire)?Strings.YOUR_ACCOUNT_WILL_EXPIRE:daysText);
                    cells.AppendLine(string.Format(ResourceStrings.GetLocalizedString30(), daysCell));
                    continue;
                }
                bool found = false;
                if (propertyName.StartsWith(Strings.PwcPrefPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    // Drops the first seven characters of the name, then matches the rest
                    // case-insensitively against the user's parent properties.
                    string parentPropertyName = propertyName.Substring(7);
                    foreach (KeyValuePair<string, string> pair in userInfo.CustomParentProperties
                    .Where(x => x.Key.Equals(parentPropertyName, StringComparison.OrdinalIgnoreCase)))
                    {
                        cells.AppendLine(string.Format(ResourceStrings.GetLocalizedString30(), System.Net.WebUtility.HtmlEncode(pair.Value)));
                        found = true;
                        // Only the first matching pair is used, so duplicate keys differing only
                        // in case produce a single cell.
                        break;
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, string> pair in userInfo.CustomProperties
                    .Where(x => x.Key.Equals(propertyName, StringComparison.OrdinalIgnoreCase)))
                    {
                        cells.AppendLine(string.Format(ResourceStrings.GetLocalizedString30(), System.Net.WebUtility.HtmlEncode(pair.Value)));
                        found = true;
                        break;
                    }
                }
                // Keeps the row aligned with the header: a property the user lacks still gets a
                // placeholder cell.
                if (!found)
                {
                    cells.AppendLine(string.Format(ResourceStrings.GetLocalizedString30(), ResourceStrings.GetLocalizedString63()));
                }
                 
            }

            return cells.ToString();
        }

        private static string GetHeader(string summaryDescription, string headerEmail, ReportTo reportTo)
        {
            StringBuilder report = new StringBuilder(1024);
            // Trims the template header and converts UI line feeds to the e-mail form; null
            // becomes empty.
            headerEmail = string.IsNullOrEmpty(headerEmail) ? string.Empty : headerEmail.Trim().Replace(Strings.UILinefeed, Strings.EmailLineFeed);
            report.AppendLine("<table width=\"100%\">");
            if (!IsAuditorCoreMessagesInsteadPwcMessagesIn || reportTo == ReportTo.Admin)
            {
                report.AppendLine(ResourceStrings.GetLocalizedString16());
                 
                // With no license object the expiry notice is skipped, but the surrounding product
                // rows are still written.
                if( Program.License != null )
                {
                    int daysLeft = Program.License.DaysLeft;
                    // The notice appears only within the last seven days. For example, daysLeft 5
                    // yields GetDaysString(5), placed into the evaluation or licensed text.
                    if (daysLeft <= 7)
                    {
                        string infString = Program.License.IsEvaluation
                            ? ResourceStrings.GetLocalizedString20()
                            : ResourceStrings.GetLocalizedString19();
                        // A count of zero shows Strings.Inf instead of a number of days.
                        var strDays = daysLeft == 0 ? Strings.Inf : GetDaysString(daysLeft);
                        infString = string.Format(infString, strDays);
                        // Formats in two steps: the days go into the inner sentence, and that
                        // sentence then goes into an outer evaluation or licensed wrapper.
                        infString = string.Format(
                            Program.License.IsEvaluation
                                ? ResourceStrings.GetLocalizedString18()
                                : ResourceStrings.GetLocalizedString21(),
                            infString);
                        report.AppendLine(infString);
                    }
                }
                report.AppendLine(ResourceStrings.GetLocalizedString24());
            }

            // Only manager reports show the template header, followed by an empty row as a spacer
            // before the summary.
            if (!string.IsNullOrEmpty(headerEmail) && reportTo == ReportTo.Manager)
            {
                report.AppendLine(string.Format(ResourceStrings.GetLocalizedString22(), headerEmail)); 
                report.AppendLine(string.Format(ResourceStrings.GetLocalizedString22(), string.Empty));
            }

            // The summary is always the last row, for every target.
            report.AppendLine(string.Format(ResourceStrings.GetLocalizedString22(), summaryDescription));
            report.AppendLine( "</table>" );
            return report.ToString();
        }

        /// <summary>
        /// Admin and Manager change what GetReport and GetHeader include. In this code, User
        /// behaves like Manager for the flag checks but never gets the header e-mail row.
        /// </summary>
        public enum ReportTo
        {
            Admin,
            Manager,
            User,
        }
    }
}
