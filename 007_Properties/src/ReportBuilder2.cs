/*
 * Builds the HTML report pages for inactive user results. GenerateReport sorts the users and
 * builds a status message with BuildStatusMessage. It renders one table row per user through
 * SetProps, FillReportRow and MergeReportLineWithPattern, then wraps everything in a page with
 * BuildHtmlReportDocument, which calls BuildHtmlReport for the logo and license banner block.
 * _props is a single static dictionary that is cleared and refilled for each user, so rows are
 * built strictly one after another and must not be built concurrently. GenerateSummaryReport,
 * BuildDefaultReport and ReportError reuse the same page wrapper without a table, and each catches
 * its own exceptions and returns the error text instead of HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Ellavan.IUT.Library;
using System.Collections;
using System.Globalization;
using Ellavan.IUT.Library.Events;
using System.Diagnostics;
using System.Net;
using PrivaLio.ADInactUserTracker;
using ADInactUserTracker = Ellavan.IUT.Library.ADInactUserTracker;
using Event = Ellavan.PEA.Library.Events.Event;

internal sealed partial class ReportBuilder2
{
    /// <summary>
    /// When true, FillReportRow writes NOT_AVAILABLE into userOption instead of userOutReportInfo,
    /// but only in the branch without account-name filtering and only for users with a recorded
    /// last logon and non-empty userOutReportInfo.
    /// </summary>
    public static bool UseDefaultReport = false;

    /// <summary>
    /// Placeholder map for the row being built: SetProps clears and refills it per user,
    /// BuildUserReportBody and FillReportRow then overwrite some entries, and
    /// MergeReportLineWithPattern reads it to emit the cells.
    /// </summary>
    private static readonly Dictionary<string, string> _props = new Dictionary<string, string>();
    /// <summary>
    /// Cache for LicenseEvaluation; null means the registry has not been read yet in this process.
    /// </summary>
    private static bool? _licenseEvaluation = null;

    /// <summary>
    /// Wraps the logo block, the optional table and an optional host-name footer in a complete
    /// page; a null or empty tableData adds nothing between the logo block and the footer.
    /// </summary>
    private static string BuildHtmlReportDocument(string summary, string tableData, string message, OutputMode outputMode)
    {
        StringBuilder sb = new StringBuilder(1024);
        sb.AppendLine("<HTML>");
        sb.AppendLine("<HEAD>");

        sb.AppendLine(
            string.Format(
                ResourceStrings.LocalizedString019(),
                ResourceStrings.LocalizedString020()));

        sb.AppendLine(ResourceStrings.LocalizedString015());
        sb.AppendLine("</HEAD>");

        sb.AppendLine("<BODY>");
        sb.AppendLine("<TABLE id='container' align=center border=0 cellpadding=0 cellspacing=0>");
        sb.AppendLine("<TR><TD class='cont'>");

        sb.AppendLine("<DIV id='content'>");
        sb.AppendLine(BuildHtmlReport(summary, message, outputMode));

        if (!string.IsNullOrEmpty(tableData))
        {
            sb.AppendLine(tableData);
        }

        // The footer is hidden only when the evaluation flag is set and the mode is Report;
        // evaluation plus Preview, or a non-evaluation install in any mode, still shows it.
        bool showFooter = !LicenseEvaluation || outputMode != OutputMode.Report;
        if (showFooter)
        {
            sb.AppendLine(string.Format(ResourceStrings.LocalizedString003(), GetLocalHostName()));
        }
        sb.AppendLine("</DIV>");

        sb.AppendLine("</TD></TR>");
        sb.AppendLine("</TABLE>");
        sb.AppendLine("</BODY>");
        sb.AppendLine("</HTML>");

        var retVal = sb.ToString();
        return retVal;
    }

    /// <summary>
    /// Produces the DIV with the license banner, the optional message and the summary, in that
    /// order.
    /// </summary>
    private static string BuildHtmlReport(string summary, string message, OutputMode reportType)
    {

        StringBuilder sb = new StringBuilder(1024);

        // Trimming and turning CRLF into <br> keeps multi-line text readable in HTML; a null or
        // empty message becomes empty, which skips the message block below.
        message = string.IsNullOrEmpty(message) ? string.Empty : message.Trim().Replace("\r\n", "<br>");

        sb.AppendLine("<DIV id='logo'>");
        bool showBannerIfLicenseExpire = !LicenseEvaluation || reportType != OutputMode.Report;
        if (showBannerIfLicenseExpire)
        {
            sb.AppendLine(ResourceStrings.LocalizedString004());
            // The expiry notice appears when DaysLeft is 7 or less; for example DaysLeft 3 puts
            // FormatDaysLeft(3) into the evaluation or regular template, while DaysLeft 0 uses
            // EXPIRES_AT_TODAY instead of a count.
            if (Globals.License.DaysLeft <= 7)
            {
                var licenseBooster = Globals.License.IsEvaluation ? ResourceStrings.LocalizedString008() : ResourceStrings.LocalizedString007();

                licenseBooster = string.Format(licenseBooster, (Globals.License.DaysLeft == 0) ? /* the license is valid at this time */ Resources.Strings.EXPIRES_AT_TODAY : ReportBuilder2.FormatDaysLeft(Globals.License.DaysLeft));
                // Second formatting step: the text built above becomes the argument of an outer
                // template, again chosen by IsEvaluation.
                licenseBooster = string.Format(Globals.License.IsEvaluation ? ResourceStrings.LocalizedString005() : ResourceStrings.LocalizedString009(), licenseBooster);
                sb.AppendLine(licenseBooster);
            }
            sb.AppendLine(ResourceStrings.LocalizedString012());
        }
        if (!string.IsNullOrEmpty(message))
        {
            // The message is shown only in Report mode and is followed by one empty formatted
            // entry as a spacer; in Preview mode it is dropped.
            if (reportType == OutputMode.Report)
            {
                sb.AppendLine(string.Format(ResourceStrings.LocalizedString010(), message));
                sb.AppendLine(string.Format(ResourceStrings.LocalizedString010(), string.Empty));
            }
        }

        // The summary is always appended; string.Format renders a null summary as empty text.
        sb.AppendLine(string.Format(ResourceStrings.LocalizedString010(), summary));
        sb.AppendLine("</DIV>");
        var retVal = sb.ToString();
        return retVal;
    }

    /// <summary>
    /// Formats the count with the invariant culture so the digits do not depend on the current
    /// thread culture, e.g. 5 becomes "5" inside the resource template.
    /// </summary>
    public static string FormatDaysLeft(int cnt)
    {
        var retVal = string.Format(ResourceStrings.LocalizedString013(), cnt.ToString(CultureInfo.InvariantCulture));
        return retVal;
    }


    /// <summary>
    /// Generates html report with saved stored inactive users.
    /// </summary>
    /// <param name="customMailReportIut">The report template settings.</param>
    /// <param name="inactiveUsers">The collection of users, which will parsed and included in report.</param>
    public static string BuildUserReportBody(CustomMailReportIUT customMailReportIut, IList inactiveUsers, CTaskInfo taskSettings)
    {
        // The builder starts with the opening TABLE tag, and AppendLine then ends that line.
        var sb = new StringBuilder("<TABLE cellpadding=2 cellspacing=0 width=90% align=center border=0 class='lorvera_report_table'>");
        sb.AppendLine();
        sb.AppendLine("<TR>");
        #region report table headers

        // One header cell per ParseColumnsHeader entry, each formatted through the same resource
        // template.
        foreach (var header in customMailReportIut.ParseColumnsHeader)
        {
            sb.AppendLine(string.Format(ResourceStrings.LocalizedString016(), header));
        }

        sb.AppendLine("</TR>");
        #endregion

        #region report table body
        {
            // otherPropNames becomes a copy of PropNames, or stays empty when PropNames is null;
            // SetProps adds these names as empty values so every row has them as keys.
            string[] nativeList = null;
            var otherPropNames = new List<string>();
            if (customMailReportIut.PropNames != null)
            {
                nativeList = customMailReportIut.PropNames;
            }
            if (nativeList != null)
            {
                otherPropNames.AddRange(nativeList);
            }

            // Each list element is cast to SUserInfo; an element of another type throws, and
            // GenerateReport catches that and retries with the default template.
            foreach (ADInactUserTracker.SUserInfo x in inactiveUsers)
            {
                sb.AppendLine("<TR>");
                // Line breaks in the error text become <br /> so they survive in HTML; this
                // changes the item in the caller's list.
                x.sError = x.sError.Replace("\r\n", "<br />");
                x.sError = x.sError.Replace("\r\n", "<br />");
                // nDaysInactive is derived from the last logon value and dInActive from the
                // creation time; FillReportRow picks between them depending on whether a last
                // logon exists.
                int nDaysInactive = CInactiveAccFinder.GetDaysInActive(x.nlastLogon);
                string dInActive = CInactiveAccFinder.GetDaysCreationTime(x.whenCreated);
                SetProps(_props, x, otherPropNames, customMailReportIut);

                // The percent-wrapped domain key is only touched when SetProps added it, and an
                // empty value is shown as NOT_AVAILABLE.
                if (_props.ContainsKey(@"%targetUserDomain%"))
                {
                    if (string.IsNullOrEmpty(_props[@"%targetUserDomain%"]))
                    {
                        _props[@"%targetUserDomain%"] = Resources.Strings.NOT_AVAILABLE;
                    }
                }
                // ParseColumnsBody is passed as the cell pattern; FillReportRow reads the shared
                // _props filled just above.
                FillReportRow(taskSettings, customMailReportIut.ParseColumnsBody, x, dInActive, sb, nDaysInactive);
                sb.AppendLine("</TR>");
            }
            sb.AppendLine("</TABLE>");
        }
        #endregion

        string Out = sb.ToString();
        return Out;
    }

    /// <summary>
    /// Final html report before email.
    /// </summary>
    /// <param name="isAuditSetup">Whether it is Setup specific processing.</param>
    /// <param name="warnings">Warnings.</param>
    /// <param name="eventWriter">The event writer. Contains logged events.</param>
    public static string BuildStatusMessage(bool isAuditSetup, bool warnings, IEventWriter eventWriter)
    {
        // Builds the status text placed above the table: an optional audit-setup banner followed
        // by one of two fixed texts.
        var st = new StringBuilder();
        if (isAuditSetup)
        {
            // The banner is added only in audit setup when errors or warnings were logged; errors
            // take precedence for both the type word and the banner text.
            if (eventWriter.WasErrors || eventWriter.WasWarnings)
            {
                string typeError = eventWriter.WasErrors ? Resources.Strings.ERRORS : Resources.Strings.WARNING;
                string bannerError = eventWriter.WasErrors ? Resources.Strings.AUDITSETUP_ERROR_IN_LOGFILE : Resources.Strings.AUDITSETUP_WARNING_IN_LOGFILE;

                st.Append(
                    string.Format(
                        ResourceStrings.LocalizedString011(),
                        typeError,
                        bannerError,
                        GetLocalHostName()));
            }
        }
        // GenerateReport passes true here when no users were found, so the first text is chosen
        // for an empty result and the second otherwise.
        st.Append(warnings ? ResourceStrings.LocalizedString014() : ResourceStrings.LocalizedString018());
        var Out = st.ToString();
        return Out;
    }

    /// <summary>
    /// Returns the local fully qualified name from HelperFunc; it is used in the page footer and in
    /// the audit-setup banner.
    /// </summary>
    public static string GetLocalHostName()
    {
        string fqdn = HelperFunc.GetLocalFqdn();
        return fqdn;
    }

    /// <summary>
    /// Turns each wildcard into an anchored, case-insensitive regex and returns true on the first
    /// match; an empty wildcard list returns false.
    /// </summary>
    private static bool IsWildCardMatch(string text, IEnumerable<string> wildCards)
    {
        foreach (var wildcard in wildCards)
        {
            string pattern = wildcard.Trim();

            // Backslashes are escaped first so the backslashes added for dots are not doubled; for
            // example " svc.*" becomes "svc\..*" and matches "SVC.backup". Only backslash, dot and
            // star are escaped, so other regex characters keep their regex meaning.
            pattern = pattern.Replace(@"\", @"\\");
            pattern = pattern.Replace(@".", @"\.");
            pattern = pattern.Replace(@"*", @".*");
            // A wildcard that is empty after trimming becomes ".*" and matches any text.
            if (pattern.Length == 0)
            {
                pattern = @".*";
            }
            if (Regex.IsMatch(text, string.Format(@"^{0}$", pattern), RegexOptions.IgnoreCase))
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// For each pattern entry, finds the key k for which the entry equals "%k%" and emits one cell
    /// with its value; an entry with no such key emits nothing, so "%targetDaysInactive%" is filled
    /// from the key targetDaysInactive.
    /// </summary>
    private static string MergeReportLineWithPattern(Dictionary<string, string> parsedRow, string[] ReportPattern)
    {
        var reportStringBuilder = new StringBuilder();

        foreach (var x in ReportPattern)
        {
            string body = x;
            // Dictionary keys are unique, so at most one pair matches; flag records whether a cell
            // should be written at all.
            bool flag = false;
            var webUrl = x;
            foreach (KeyValuePair<string, string> o in
                parsedRow.Where(row => webUrl.Equals(
                                           string.Format(@"%{0}%", row.Key)
                                           )))
            {
                body = o.Value;
                flag = true;
            }
            if (flag)
            {
                reportStringBuilder.AppendFormat(ResourceStrings.LocalizedString017(), body);
            }
        }
        string retVal = reportStringBuilder.ToString();
        return retVal;
    }

    /// <summary>
    /// Resets the map and fills it from the user's properties, then adds the extra names and the
    /// template column entries that are still missing.
    /// </summary>
    private static void SetProps(IDictionary<string, string> o, ADInactUserTracker.SUserInfo userInfo, IEnumerable<string> otherPropNames, CustomMailReportIUT customMailReportIut)
    {
        if (o == null)
        {
            throw new ArgumentNullException("o");
        }
        // Clearing first keeps values from the previous user out of this row.
        o.Clear();

        if (userInfo.Props != null)
        {
            foreach (DictionaryEntry info in userInfo.Props)
            {
                // Property values are HTML-encoded so directory text cannot inject markup; values
                // that FillReportRow writes later are not encoded here.
                o.Add(info.Key.ToString(), WebUtility.HtmlEncode(info.Value.ToString()));
            }
        }

        if (otherPropNames != null)
        {
            // The predicate checks o at each step, so a name listed twice in otherPropNames is
            // added only once and existing property values are kept.
            foreach (string key in otherPropNames.Where(key => !o.ContainsKey(key)))
            {
                o.Add(key, string.Empty);
            }
        }

        // Without header columns, no template entries are added.
        if (customMailReportIut.ParseColumnsHeader == null)
        {
            return;
        }

        for (int i = 0; i < customMailReportIut.ParseColumnsHeader.Length; i++)
        {
            // Column entries containing ":TimeStamp" are skipped, and entries that already exist
            // keep their values; any other entry is added with its own text as the value.
            if (customMailReportIut.ParseColumnsBody[i].Contains(":TimeStamp"))
            {
                continue;
            }

            if (o.ContainsKey(customMailReportIut.ParseColumnsBody[i]))
            {
                continue;
            }

            if (customMailReportIut.ParseColumnsHeader.Length == customMailReportIut.ParseColumnsBody.Length)
            {
                o.Add(customMailReportIut.ParseColumnsBody[i], customMailReportIut.ParseColumnsBody[i]);
            }
            else if (customMailReportIut.ParseColumnsHeader.Length > customMailReportIut.ParseColumnsBody.Length)
            {
                o.Add(customMailReportIut.ParseColumnsBody[i], customMailReportIut.ParseColumnsBody[i]);
            }
        }
    }

    /// <summary>
    /// Sorts the users in place, builds the status message (Preview counts as audit setup), renders
    /// the table only when users exist, and wraps the result in a page whose message is the report
    /// name, which is shown only in Report mode.
    /// </summary>
    public static string GenerateReport(CTaskInfo taskSettings, ArrayList inactiveItems, CustomMailReportIUT reportTemplate, string mc_ReportName, SharedFuncs.TemplateType templateType, IEventWriter eventWriter)
    {
        string table;
        string retValue;

        try
        {
            var message = string.Format("Number of users found: {0}", inactiveItems.Count);

            Trace.WriteLine(message);
            inactiveItems.Sort(new IUTUserComparer());
            string tableHeader = ReportBuilder2.BuildStatusMessage((templateType == SharedFuncs.TemplateType.Preview), inactiveItems.Count == 0, eventWriter);
            table = null;
            if (inactiveItems.Count != 0)
            {
                try
                {
                    // A failure with the configured template is logged as a warning event and the
                    // table is rebuilt once with the default template; if that attempt also fails,
                    // the outer catch handles it.
                    table = ReportBuilder2.BuildUserReportBody(reportTemplate, inactiveItems, taskSettings);
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(string.Format(ResourceStrings.LocalizedString127(), e.ToString()));
                    eventWriter.WriteEvent(Event.GetTargetWarningEvent(HelperFunc.GetManagedObjectName(taskSettings), string.Format(ResourceStrings.LocalizedString127(), e.Message), null));
                    reportTemplate = new CustomMailReportIUT(SharedFuncs.GetDefaultReportTemplate(), Globals.MbFullVersion);
                    table = ReportBuilder2.BuildUserReportBody(reportTemplate, inactiveItems, taskSettings);
                }
            }

           retValue = ReportBuilder2.BuildHtmlReportDocument(tableHeader, table, mc_ReportName, templateType == SharedFuncs.TemplateType.Preview ? OutputMode.Preview : OutputMode.Report);
        }
        catch (Exception ex)
        {
            // The trace gets the full exception text, while the event and the returned string get
            // only its message.
            string detailError = string.Format("{0}:\r\n{1}", ResourceStrings.LocalizedString041(), ex.ToString());

            Trace.TraceWarning(detailError);

            detailError = string.Format("{0}:\r\n{1}", ResourceStrings.LocalizedString041(), ex.Message);

            eventWriter.WriteEvent(Event.GetTargetErrorEvent(HelperFunc.GetManagedObjectName(taskSettings), detailError, null));

            retValue = detailError;
        }
        return retValue;
    }

    private static void FillReportRow(CTaskInfo taskSettings, string[] reportColumnsHeader, ADInactUserTracker.SUserInfo x, string dInActive, StringBuilder st, int nDaysInactive)
    {
        // With account-name filtering on, users whose account name matches none of the wildcards
        // get no cells, and the caller still writes their empty TR pair.
        if (taskSettings.bFilterByAccountName)
        {
            bool compatibleFilter = IsWildCardMatch(x.sAMAccountName, taskSettings.lstUsersWildcards);
            if (compatibleFilter)
            {
                // With no last logon, targetDaysInactive takes the creation-based value and
                // targetDaysInactive_24 becomes NOT_AVAILABLE; userOption falls back to
                // NOT_AVAILABLE when userOutReportInfo is null or empty.
                if (x.nlastLogon == 0)
                {
                    if (_props.ContainsKey(@"targetDaysInactive"))
                    {
                        _props[@"targetDaysInactive"] = string.Format("{0}d", dInActive);
                    }
                    if (_props.ContainsKey(@"targetDaysInactive_24"))
                    {
                        _props[@"targetDaysInactive_24"] = Resources.Strings.NOT_AVAILABLE;
                    }
                    if (_props.ContainsKey(@"userOption"))
                    {
                        if (!string.IsNullOrEmpty(x.userOutReportInfo))
                        {
                            _props[@"userOption"] = x.userOutReportInfo;
                        }
                        else
                        {
                            _props[@"userOption"] = Resources.Strings.NOT_AVAILABLE;
                        }
                    }
                    var res = MergeReportLineWithPattern(_props, reportColumnsHeader);
                    st.Append(res);
                }
                else
                {
                    // With a last logon, nDaysInactive 45 becomes "45d" in targetDaysInactive_24,
                    // and targetDaysInactive still uses the creation-based value.
                    if (_props.ContainsKey(@"targetDaysInactive_24"))
                    {
                        _props[@"targetDaysInactive_24"] = string.Format("{0}d", nDaysInactive);
                    }
                    if (_props.ContainsKey(@"targetDaysInactive"))
                    {
                        _props[@"targetDaysInactive"] = string.Format("{0}d", dInActive);
                    }
                    // Only an exact empty string selects NOT_AVAILABLE here; a null
                    // userOutReportInfo goes to the else branch and is stored as it is.
                    if (x.userOutReportInfo == string.Empty)
                    {
                        if (_props.ContainsKey(@"userOption"))
                        {
                            _props[@"userOption"] = Resources.Strings.NOT_AVAILABLE;
                        }
                        st.Append(MergeReportLineWithPattern(_props, reportColumnsHeader));
                    }
                    else
                    {
                        if (_props.ContainsKey(@"userOption"))
                        {
                            _props[@"userOption"] = x.userOutReportInfo;
                        }
                        st.Append(MergeReportLineWithPattern(_props, reportColumnsHeader));
                    }
                }
            }
        }
        else
        {
            // Same filling rules as the filtered branch, applied to every user.
            if (x.nlastLogon == 0)
            {
                if (_props.ContainsKey(@"targetDaysInactive"))
                {
                    _props[@"targetDaysInactive"] = dInActive + "d";
                }
                if (_props.ContainsKey(@"targetDaysInactive_24"))
                {
                    _props[@"targetDaysInactive_24"] = Resources.Strings.NOT_AVAILABLE;
                }
                if (_props.ContainsKey(@"userOption"))
                {
                    if (!string.IsNullOrEmpty(x.userOutReportInfo))
                    {
                        _props[@"userOption"] = x.userOutReportInfo;
                    }
                    else
                    {
                        _props[@"userOption"] = Resources.Strings.NOT_AVAILABLE;
                    }
                }
                {
                    st.Append(MergeReportLineWithPattern(_props, reportColumnsHeader));
                }
            }
            else
            {
                if (_props.ContainsKey(@"targetDaysInactive_24"))
                {
                    _props[@"targetDaysInactive_24"] = nDaysInactive + "d";
                }
                if (_props.ContainsKey(@"targetDaysInactive"))
                {
                    _props[@"targetDaysInactive"] = dInActive + "d";
                }
                if (x.userOutReportInfo == string.Empty)
                {
                    if (_props.ContainsKey(@"userOption"))
                    {
                        _props[@"userOption"] = Resources.Strings.NOT_AVAILABLE;
                    }
                    st.Append(MergeReportLineWithPattern(_props, reportColumnsHeader));
                }
                else
                {
                    // UseDefaultReport is checked only in this branch.
                    if (!ReportBuilder2.UseDefaultReport)
                    {
                        if (_props.ContainsKey(@"userOption"))
                        {
                            _props[@"userOption"] = x.userOutReportInfo;
                        }
                        st.Append(MergeReportLineWithPattern(_props, reportColumnsHeader));
                    }
                    else
                    {
                        if (_props.ContainsKey(@"userOption"))
                        {
                            _props[@"userOption"] = Resources.Strings.NOT_AVAILABLE;
                        }
                        st.Append(MergeReportLineWithPattern(_props, reportColumnsHeader));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a page with only a status message, always as audit setup and with the warnings flag
    /// set; on failure it logs through CollectorRunner and returns the error text.
    /// </summary>
    public static string GenerateSummaryReport(CTaskInfo taskSettings, IEventWriter eventWriter, OutputMode outputMode)
    {
        string retValue;
        try
        {
            string tableHeader = ReportBuilder2.BuildStatusMessage(true, true, eventWriter);

            retValue = ReportBuilder2.BuildHtmlReportDocument(
                tableHeader,
                null,
                null,
                outputMode);
        }
        catch (Exception ex)
        {
            string detailError = string.Format("{0}:\r\n{1}", ResourceStrings.LocalizedString041(), ResourceStrings.LocalizedString034());

            Trace.TraceWarning(ex.ToString());

            CollectorRunner.LogError(detailError);

            retValue = detailError;
        }
        return retValue;
    }

    /// <summary>
    /// Builds a Preview page whose summary is a fixed resource text, with no table and no message;
    /// on failure it returns the formatted exception message.
    /// </summary>
    internal static string BuildDefaultReport(CTaskInfo taskInfo)
    {
        string retValue;
        try
        {
            var sw = BuildHtmlReportDocument(
                ResourceStrings.LocalizedString001(),
                null,
                null,
                OutputMode.Preview);
            retValue = sw;
        }
        catch (Exception ex)
        {
            string detailError = string.Format(ResourceStrings.LocalizedString030(), ex.Message, string.Empty);

            Trace.TraceWarning(detailError);

            retValue = detailError;
        }

        return retValue;
    }

    internal static string ReportError(CTaskInfo taskInfo, string detailedErrorMessage, IEventWriter eventWriter)
    {
        string retValue;
        try
        {
            // The error event is written before BuildStatusMessage runs, so the writer's error
            // state includes this error when the banner is chosen.
            detailedErrorMessage = string.Format(Resources.Strings.IUT_TARGET_ERROR, detailedErrorMessage);

            eventWriter.WriteEvent(Event.GetErrorEvent(detailedErrorMessage, null));

            string tableHeader = ReportBuilder2.BuildStatusMessage(true, true, eventWriter);

            var sw = BuildHtmlReportDocument(
                tableHeader,
                null,
                null,
                OutputMode.Preview);

            retValue = sw;
        }
        catch (Exception ex)
        {
            string detailError = string.Format(ResourceStrings.LocalizedString030(), ex.Message, string.Empty);

            Trace.TraceWarning(detailError);

            retValue = detailError;
        }

        return retValue;
    }


    /// <summary>
    /// Reads the EvaluationVersion registry value once per process: any non-zero integer means
    /// true, while a missing or non-numeric value means false.
    /// </summary>
    private static bool LicenseEvaluation
    {
        get
        {
            if (!_licenseEvaluation.HasValue)
            {
                // Setting false before the read means a missing value, a parse failure or an
                // exception from the registry call all leave false cached, and the registry is not
                // read again later.
                _licenseEvaluation = false;
                var r = HelperFunc.GetRegistryValue(@"EvaluationVersion");
                if (r != null)
                {
                    int p;
                    if (int.TryParse(r.ToString(), out p))
                    {
                        _licenseEvaluation = (p != 0);
                    }
                }
                Trace.TraceInformation(string.Format("Is evaluation: {0}.", _licenseEvaluation));
            }
            return _licenseEvaluation.Value;
        }
    }
}
