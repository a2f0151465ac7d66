/*
 * Finds directory user accounts whose passwords or accounts are close to expiry and sorts them
 * into lists for user mail and SMS, administrator, manager and account-expiry notices.
 * CollectUsers builds an LDAP filter and one DirectorySearcher per configured OU, or one for the
 * whole domain, and passes each to DoQuery. DoQuery loads the attributes the templates need, runs
 * the search, and starts one worker thread per processor; each worker pops results from a shared
 * stack and runs ProcessRecordForPwdExpiration. For each record the workers find the password
 * lifetime from the domain default, a user attribute or fine-grained password settings objects,
 * work out the days left, apply the task's filters, and add the user to shared lists under locks.
 * DoQuery sets the task, list and template fields before starting the workers, which read them,
 * and the PSO, group and template caches stay filled across calls on the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ActiveDs;
using PrivaLio;
using Ellavan.PEA.Library.Events;
using Ellavan.PEA.Library.Extensions;
using Ellavan.PEA.Library.Factories;
using Stopwatch = System.Diagnostics.Stopwatch;
using Trace = System.Diagnostics.Trace;
using SessionInterfaces = sessioninterfaces;

namespace Ellavan.PEA.Library
{
    public class CExpPassFinder
    {
        public const string SsAmAccountType = "805306368";
        /// <summary>
        /// Optional progress display; every progress method checks it for null, so leaving it unset
        /// turns progress reporting off.
        /// </summary>
        public ProgressBarF Pbar;
        /// <summary>
        /// Client timeout in seconds for every DirectorySearcher built here. The constructor
        /// replaces the default of 60 with the registry value, and it cannot change after that.
        /// </summary>
        public readonly int NSearchTimeout = 60;
        /// <summary>
        /// Holds the message of the most recent directory or query failure, so callers can show it
        /// after a false or null result.
        /// </summary>
        public string SLastError = string.Empty;
        private ArrayList adminUsers;
        private List<string> propertyNames;
        private ArrayList users;
        /// <summary>
        /// In OU mode this points at the same ArrayList the caller passed in, so the results of
        /// every OU are appended to the caller's own list.
        /// </summary>
        private ArrayList collectedUsers;
        private List<SUserInfo> collectedAccountExpires;
        /// <summary>
        /// Points at the list DoQuery hands back through its out parameter, so FormAccCont's
        /// additions reach the caller directly.
        /// </summary>
        private List<SUserInfo> accountExpiresUsers;
        /// <summary>
        /// Maps a managedBy distinguished name to an ArrayList of the users it manages. DoQuery
        /// replaces it on each call and workers fill it under a lock.
        /// </summary>
        private Hashtable managers;
        private int progressCounter;
        private int progressStep;
        private TimeSpan maxPwdAge;
        private TimeSpan defaultPwdAge;
        private string[] templateFileNames;
        private CTaskInfo taskInfo;
        private IEventWriter eventWriter;
        private bool isCanceled;
        /// <summary>
        /// Maps a full LDAP path of a password settings object to its lifetime. Failed lookups also
        /// store maxPwdAge here, so a bad path is not queried twice.
        /// </summary>
        private readonly Dictionary<string, TimeSpan> psoCache = new Dictionary<string, TimeSpan>();
        /// <summary>
        /// Holds the lifetime chosen for a whole msDS-ResultantPSO value collection, keyed by the
        /// collection object itself.
        /// </summary>
        private readonly Dictionary<ResultPropertyValueCollection, TimeSpan> psoValuesCache = new Dictionary<ResultPropertyValueCollection, TimeSpan>();
        /// <summary>
        /// Work queue shared by the worker threads. Job pops from it under a lock.
        /// </summary>
        private readonly Stack<SearchResult> pendingResults = new Stack<SearchResult>();
        /// <summary>
        /// Maps a group distinguished name to the SIDs of that group and every group it is nested
        /// in, so nested membership is resolved once per group.
        /// </summary>
        private readonly Dictionary<string, List<string>> groupSidCache = new Dictionary<string, List<string>>();
        /// <summary>
        /// Wildcard patterns read from pg-procList.ini. Any record whose path matches one of them
        /// is skipped.
        /// </summary>
        private readonly List<string> excludedPaths = new List<string>();
        /// <summary>
        /// Placeholder names per template, keyed by report path plus the SMS flag.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<string>> templatePropertiesCache = new Dictionary<string, IEnumerable<string>>();

        public CExpPassFinder()
        {
            // Reads the timeout from the registry here, so the readonly field is fixed before any
            // searcher is created.
            NSearchTimeout = GetNSearchTimeout();
            Trace.TraceInformation("Expired password user search timeout set to {0} seconds", NSearchTimeout);
        }

        public IEventWriter EventWriter { get => eventWriter; set => eventWriter = value; }

        /// <summary>
        /// Cancellation flag. DoQuery checks it after the search and after the workers join, and
        /// each worker checks it before taking the next record.
        /// </summary>
        public bool LclIsCanceled { get => isCanceled; set => isCanceled = value; }

        public static string EscapeLdapPsoPath(string psoPath)
        {
            var index = psoPath.IndexOf("LDAP://", StringComparison.Ordinal);
            var ldapFront = psoPath.Substring(0, index + 7);
            var otherPart = psoPath.Remove(0, index + 7);
            psoPath = otherPart;
            var startPoint = psoPath.IndexOf("/", StringComparison.Ordinal);
            var skipPart = psoPath.Substring(startPoint);
            psoPath = psoPath.Remove(startPoint);
            var result = EscapeValueForLdap(psoPath);
            result = ldapFront + result + skipPart;
            return result;
        }

        /// <summary>
        /// Puts a backslash before every '/' and copies every other character as it is, so "a/b"
        /// becomes "a\/b". An empty string gives an empty string.
        /// </summary>
        public static string EscapeValueForLdap(string psoPath)
        {
            var str = new StringBuilder();
            foreach (var c in psoPath)
            {
                if (c == '/')
                {
                    str.Append("\\/");
                }
                else
                {
                    str.Append(c);
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Entry point for one run. It reads the domain password age, builds the common filter, and
        /// then either queries each configured OU and merges the results or queries the whole
        /// domain once. It returns whether any query succeeded. Any exception, including a
        /// malformed OU name, is logged and rethrown, so one bad OU stops the whole collection.
        /// </summary>
        public bool CollectUsers(CTaskInfo tiInternal, ref ArrayList lstUsersPassInternal, ref ArrayList lstUsersForAdmPass, out Hashtable htManagers, out List<SUserInfo> usersWithAccountExpires)
        {
            htManagers = new Hashtable();
            taskInfo = tiInternal;
            users = lstUsersPassInternal;
            collectedUsers = lstUsersPassInternal;
            collectedAccountExpires = new List<SUserInfo>();
            usersWithAccountExpires = new List<SUserInfo>();
            try
            {
                var result = new Hashtable();
                // Must run before the filter and queries. GetMaxPwdAge can also shorten
                // taskInfo.StrDomainName to its first label, and later LDAP paths use that
                // shortened name.
                maxPwdAge = GetMaxPwdAge(taskInfo);
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"Max pwd age is {maxPwdAge.Ticks}");
                var strFilter = GetCommonFilter(taskInfo);
                if (taskInfo.BFilterByOU)
                {
                    TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030563150));
                    var found = false;
                    // An OU whose searcher could not be built gives null and is passed over. The
                    // failure is kept only in SLastError.
                    foreach (string item in taskInfo.OUs)
                    {
                        // Turns a slash path such as "corp.local/Sales/East" into
                        // "OU=East,OU=Sales,DC=corp,DC=local". It throws when the path has fewer
                        // than two parts.
                        var pathForSearcher = GetCorrectOUName(item);
                        var mySearchInternal = GetDirectoryEntryByOrganizationUnitForDaysExp(taskInfo, pathForSearcher);
                        TraceExtensions.TraceByLevel(TraceLevel.Info, "Collecting OU items for path:" + item + " SUCCESS");
                        if (mySearchInternal != null)
                        {
                            // Fresh lists for each OU. DoQuery treats the first as the user list
                            // and the second as the administrator list.
                            var usForMail = new ArrayList();
                            var usForSms = new ArrayList();
                            TraceExtensions.TraceByLevel(TraceLevel.Verbose, string.Format(ResourceStringLoader.GetString(1030563114), strFilter, mySearchInternal, maxPwdAge, taskInfo, usForMail, usForSms, taskInfo.UserReportTemplates));
                            // found is OR-ed, so the method returns true when at least one OU
                            // query succeeded, even if others failed.
                            found |= DoQuery(strFilter, mySearchInternal, maxPwdAge, taskInfo, ref usForMail, ref usForSms, taskInfo.UserReportTemplates, out htManagers, out usersWithAccountExpires);
                            // DoQuery returns a new manager map for every OU. They are merged into
                            // result here, and a user already listed under the same manager is not
                            // added again.
                            foreach (DictionaryEntry entry in htManagers)
                            {
                                if (result.ContainsKey(entry.Key))
                                {
                                    var fResult = result;
                                    var olSearcher = entry.Value as ArrayList;
                                    if (olSearcher != null)
                                        foreach (var o in olSearcher
                                            .Cast<SUserInfo>()
                                            .Where(x => !((ArrayList)fResult[entry.Key]).Contains(x)))
                                            ((ArrayList)fResult[entry.Key]).Add(o);
                                }
                                else
                                    result.Add(entry.Key, entry.Value);
                            }

                            collectedUsers?.AddRange(usForMail);
                            lstUsersForAdmPass?.AddRange(usForSms);
                            collectedAccountExpires?.AddRange(usersWithAccountExpires);
                        }
                    }

                    // Hands the merged results back through the ref and out parameters.
                    // lstUsersPassInternal gets the same list object it already referred to.
                    htManagers = result;
                    lstUsersPassInternal = collectedUsers;
                    usersWithAccountExpires = collectedAccountExpires;
                    return found;
                }

                TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Collecting OU items without OU path");
                // A null OU makes the searcher bind to the domain name with SSL requested.
                var mySearcher = GetDirectoryEntryByOrganizationUnitForDaysExp(taskInfo, null);
                if (mySearcher == null)
                {
                    return false;
                }

                var debug = string.Format(ResourceStringLoader.GetString(1030563114), strFilter, mySearcher, maxPwdAge, taskInfo, users, lstUsersForAdmPass, taskInfo.UserReportTemplates);
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, debug);
                // users holds the caller's list object, so DoQuery fills the caller's lists
                // directly with no merging.
                return DoQuery(strFilter, mySearcher, maxPwdAge, taskInfo, ref users, ref lstUsersForAdmPass, taskInfo.UserReportTemplates, out htManagers, out usersWithAccountExpires);
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs one search and classifies every result. It loads the exclusion list, resets the
        /// manager map, stores its arguments in fields for the workers, and builds the attribute
        /// list with the first user template's subject and header placeholders at the front. It
        /// then starts Environment.ProcessorCount threads that drain the result stack. Afterwards
        /// it fills parent-object properties for the administrator list. It returns false, with
        /// SLastError set and an event written, on any failure or cancellation.
        /// </summary>
        public bool DoQuery(string strFilter, DirectorySearcher mySearcher, TimeSpan pwdAgeInternal, CTaskInfo tiInternal, ref ArrayList lstUsersPassInternal, ref ArrayList admLstUsersPassInternal, string[] templateFilenameInternal, out Hashtable managersInternal, out List<SUserInfo> usersWithAccountExpires)
        {
            C_GetProcList();
            managers = new Hashtable();
            maxPwdAge = pwdAgeInternal;
            taskInfo = tiInternal;
            templateFileNames = templateFilenameInternal;
            adminUsers = admLstUsersPassInternal;
            users = lstUsersPassInternal;
            PrepareProgressMeter();
            mySearcher.Filter = strFilter;
            propertyNames = GetPropertyList();
            var proplist = new List<string>();
            try
            {
                // A template that fails to load, or a null template array, only logs an error
                // here; the search still runs with the remaining attributes.
                if (templateFileNames.Length != 0)
                {
                    var template = CReport.GetMailReport(templateFileNames[0], false);
                    var header = string.IsNullOrEmpty(template.Header) ? ResourceStrings.GetLocalizedString58() : template.Header;
                    var allProperties = ExtractProperty((string.IsNullOrEmpty(template.Subject) ? ResourceStrings.GetLocalizedString58() : template.Subject) + header);
                    foreach (var property in allProperties)
                        if (!proplist.Contains(property))
                            proplist.Add(property);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Account-based group error: " + e);
            }

            // Created before the try block so the out parameter is assigned on every path.
            // accountExpiresUsers shares the same list, so the workers fill the caller's list.
            usersWithAccountExpires = new List<SUserInfo>();
            accountExpiresUsers = usersWithAccountExpires;
            // Drops the exact name "objectSID", while the "objectSid" spelling added by
            // GetPropertyList stays and supplies GetSid. The Where runs lazily as proplist grows,
            // so a name listed twice in propertyNames is loaded only once.
            foreach (var property in propertyNames.Where(item => !item.Equals("objectSID") && !proplist.Contains(item)))
                proplist.Add(property);
            propertyNames = proplist;
            mySearcher.PropertiesToLoad.AddRange(proplist.ToArray());
            PrintOutLogForQuery(strFilter);
            try
            {
                // Defaults for when no progress bar is set. The modulo in UpdProcessMeter needs a
                // step of at least 1.
                progressCounter = 0;
                progressStep = 1;
                var result = mySearcher.FindAll();
                progressStep = InitProgressMeter(result);
                // The lifetime used for users that have no maxPwdAge attribute of their own, read
                // by GetUserPwdSettingUserMaxPwdAge.
                defaultPwdAge = maxPwdAge;
                PrintOutQueryResults(result);
                foreach (SearchResult sr in result)
                    pendingResults.Push(sr);
                if (LclIsCanceled) throw new ApplicationException(ResourceStringLoader.GetString(1030563439));
                var jobTimer = new Stopwatch();
                if (Program.TraceLevel > TraceLevel.Verbose)
                    jobTimer.Start();
                var threads = new List<Thread>(Environment.ProcessorCount);
                for (var i = 0; i < Environment.ProcessorCount; i++)
                {
                    // Each worker loops until the stack looks empty or cancellation is set. Job
                    // checks the count again under the lock, so a worker that loses the race for
                    // the last record just finds nothing and leaves.
                    threads.Add(new Thread(() =>
                    {
                        while (pendingResults.Count > 0)
                        {
                            if (LclIsCanceled) break;
                            Job();
                        }
                    }));
                    threads[i].Start();
                }

                // Waits for every worker, so all shared lists are complete before the cancellation
                // check and FillGroupManagers.
                foreach (var thread in threads)
                    thread.Join();
                if (LclIsCanceled) throw new ApplicationException(ResourceStringLoader.GetString(1030563439));
                if (Program.TraceLevel > TraceLevel.Verbose)
                {
                    jobTimer.Stop();
                    Trace.TraceInformation("Implicit report time: " + jobTimer.Elapsed);
                }

                // Runs after all workers finish because it reads the Parent of every user in the
                // finished administrator list.
                FillGroupManagers(adminUsers, propertyNames.ToArray());
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError("DoQuery error: " + e);
                SLastError = e.Message + e.InnerException;
                if (EventWriter != null)
                {
                    EventWriter.WriteEvent(Event.GetErrorEvent(e.Message, null));
                }

                return false;
            }
            finally
            {
                // In finally so the out parameter is assigned even when the method returns false
                // after an exception.
                managersInternal = managers;
            }
        }

        /// <summary>
        /// Chooses the default password lifetime in this order: fine-grained-only mode gives a
        /// fixed 1001 days, then a manual value in days from the task, then a positive MAXPWDAGE
        /// registry value in days, and finally the domain attribute read over LDAP. Directory
        /// errors are wrapped in InvalidOperationException with SLastError set.
        /// </summary>
        public TimeSpan GetMaxPwdAge(CTaskInfo tiInternal)
        {
            TimeSpan timeSpan;
            int? providerRegistrySetting;
            taskInfo = tiInternal;
            if (taskInfo.IsWorkOnlyWithFineGrandedPolicies)
            {
                return new TimeSpan(1001, 0, 0, 0);
            }

            if (taskInfo.NManMaxPwdAge != null)
            {
                return new TimeSpan(taskInfo.NManMaxPwdAge.Value, 0, 0, 0);
            }

            try
            {
                // A missing or non-numeric registry value makes int.Parse throw, which is taken as
                // having no setting. Zero or negative values also fall through to the directory
                // lookup.
                providerRegistrySetting = int.Parse(SessionInterfaces.Shared_Methods.GetProviderRegistryValue(Program.Productcode, "MAXPWDAGE"));
            }
            catch
            {
                providerRegistrySetting = null;
            }

            if (providerRegistrySetting != null && providerRegistrySetting.Value > 0)
            {
                timeSpan = new TimeSpan(providerRegistrySetting.Value, 0, 0, 0);
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, timeSpan.ToString());
                return new TimeSpan(providerRegistrySetting.Value, 0, 0, 0);
            }

            var service = ResourceStrings.GetLocalizedString45();
            // Changes the task itself: "corp.local" becomes "corp", and every later path built
            // from StrDomainName uses the short form.
            taskInfo.StrDomainName = taskInfo.StrDomainName.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[0];
            var domainPath = string.Format("LDAP://{0}", taskInfo.StrDomainName);
            Trace.TraceInformation("Seek pwd expiration policy resource '{0}'", domainPath);
            DirectoryEntry directoryEntry;
            try
            {
                directoryEntry = LdapFactory.GetDirectoryEntry(taskInfo, domainPath);
            }
            catch (COMException e)
            {
                SLastError = e.Message + e.InnerException;
                Trace.TraceError(string.Format("System.Runtime.InteropServices.COMException caught {0}", e));
                throw new InvalidOperationException(string.Format(ResourceStringLoader.GetString(1030563766), service, SLastError));
            }

            var attributeName = ResourceStringLoader.GetString(1030563720);
            var attributesToLoad = new[] { attributeName };
            // Base-scope search on the domain root that loads only the one attribute.
            var dses = new DirectorySearcher(directoryEntry, "(objectClass=*)", attributesToLoad, SearchScope.Base);
            try
            {
                var values = dses.FindOne()
                    .Properties;
                if (values.Contains(attributeName))
                {
                    Trace.TraceInformation("{0} {1}", values[attributeName][0], values[attributeName].Count);
                    // The stored value long.MinValue raises an exception, which the outer catch
                    // wraps in InvalidOperationException.
                    if (Convert.ToInt64(values[attributeName][0]) == long.MinValue &&
                        !taskInfo.IsWorkOnlyWithFineGrandedPolicies)
                    {
                        throw new Exception(ResourceStrings.GetLocalizedString61());
                    }

                    try
                    {
                        // The directory stores the age as a negative count of 100-nanosecond
                        // intervals, so the absolute value gives ticks. Example: -36288000000000
                        // gives 36288000000000 ticks, which is 42 days.
                        var span = GetAbsValue(values[attributeName][0]);
                        TraceExtensions.TraceByLevel(TraceLevel.Verbose, span.ToString());
                        timeSpan = TimeSpan.FromTicks(span);
                    }
                    catch
                    {
                        Trace.TraceInformation(ResourceStringLoader.GetString(1030563619));
                        // A value that cannot be cast to long gives a zero lifetime.
                        timeSpan = TimeSpan.Zero;
                    }
                }
                else
                {
                    Trace.TraceInformation(ResourceStringLoader.GetString(1030563619));
                    // When the domain has no such attribute, the lifetime is TimeSpan.MaxValue.
                    timeSpan = TimeSpan.MaxValue;
                }
            }
            catch (COMException e)
            {
                SLastError = e.Message + e.InnerException;
                Trace.TraceError(string.Format("System.Runtime.InteropServices.COMException caught {0}", e));
                throw new InvalidOperationException(string.Format(ResourceStringLoader.GetString(1030563766), service, SLastError));
            }
            catch (Exception e)
            {
                SLastError = e.Message + e.InnerException;
                Trace.TraceError(string.Format("System.Runtime.InteropServices.COMException caught {0}", e));
                throw new InvalidOperationException(string.Format(ResourceStringLoader.GetString(1030563766), service, SLastError));
            }

            return timeSpan;
        }

        #region Private methods

        /// <summary>
        /// Collects the text between each '%' and the next end marker, taken from a resource
        /// string. The string is cut after the marker and the scan repeats until either marker is
        /// missing. Text with no '%' gives an empty list.
        /// </summary>
        private static IEnumerable<string> ExtractProperty(string x)
        {
            var list = new List<string>();
            while (true)
            {
                var startChar = x.IndexOf("%", StringComparison.Ordinal);
                if (startChar == -1)
                {
                    break;
                }

                var endChar = x.IndexOf(ResourceStringLoader.GetString(1030563604), StringComparison.Ordinal);
                if (endChar == -1)
                {
                    break;
                }

                list.Add(x.Substring(startChar + 1, endChar - startChar - 1));
                x = x.Substring(endChar + 1);
            }

            return list;
        }

        /// <summary>
        /// Scans each template file for {name} placeholders and adds names not yet present to
        /// propertyNames, so those attributes are loaded by the search. A null sequence adds
        /// nothing. propertyNames must already be set, which GetPropertyList does first.
        /// </summary>
        private void AddTemplatesForConsoleMode(IEnumerable<string> templates)
        {
            if (templates == null)
            {
                return;
            }

            foreach (var template in templates)
            {
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030567633));
                var values = ExtractPropertyFromSms(template)
                    .Where(i => !propertyNames.Contains(i));
                foreach (var value in values)
                {
                    propertyNames.Add(value);
                }
            }
        }

        /// <summary>
        /// Builds the attribute list. It starts with the administrator template's properties, adds
        /// placeholders from the user mail and SMS templates, then manager template properties not
        /// already present, and finally fixed attributes the processing code reads. The fixed names
        /// are added without a presence check, so a name can appear more than once; DoQuery removes
        /// the repeats.
        /// </summary>
        private List<string> GetPropertyList()
        {
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Extract templates from AdminReportTemplate");
            propertyNames = GetPropertiesTemplates(taskInfo.AdminReportTemplate);
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Extract templates from ManagerReportTemplate");
            var resProperties = GetPropertiesTemplates(taskInfo.ManagerReportTemplate);
            AddTemplatesForConsoleMode(taskInfo.UserReportTemplates);
            AddTemplatesForConsoleMode(taskInfo.UserSmsReportTemplates);
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Old list templates2props");

            foreach (var item in resProperties.Where(x => !propertyNames.Contains(x)))
                propertyNames.Add(item);

            TraceExtensions.TraceByLevel(TraceLevel.Verbose, string.Concat("New list templates2props",
                string.Join(",", propertyNames), Environment.NewLine, "Add objectClass and SID to templates2props"));
            propertyNames.Add("managedBy");
            propertyNames.Add("accountExpires");
            propertyNames.Add("objectSID");
            propertyNames.Add("msDS-ResultantPSO");
            propertyNames.Add("sAMAccountName");
            propertyNames.Add("userAccountControl");
            propertyNames.Add("memberOf");
            propertyNames.Add("mail");
            propertyNames.Add("proxyAddresses");
            propertyNames.Add("pwdLastSet");
            propertyNames.Add("maxPwdAge");
            propertyNames.Add("msDS-ResultantPSO");
            propertyNames.Add("objectSid");
            // The attribute that holds the SMS address is loaded only when SMS sending is on and a
            // property name is configured, which matches the condition in GetSmtp.
            if (taskInfo.SendSms && !string.IsNullOrEmpty(taskInfo.StrPropertyForEmailAdress))
            {
                propertyNames.Add(taskInfo.StrPropertyForEmailAdress);
            }

            if (taskInfo.BFilterByGroup)
            {
                propertyNames.Add("memberOf");
            }

            if (taskInfo.BNotifyManagers)
            {
                propertyNames.Add("managedBy");
            }

            return propertyNames;
        }

        /// <summary>
        /// Throws InvalidCastException unless the boxed value is a long; GetMaxPwdAge catches that
        /// and uses a zero span.
        /// </summary>
        private static long GetAbsValue(object obj)
        {
            return Math.Abs((long) obj);
        }

        /// <summary>
        /// Builds the LDAP filter for user and person objects and removes accounts by flag, mail
        /// presence and pwdLastSet, each as the task says. It adds a clause from a resource string,
        /// optionally requires a resultant PSO, and appends a clause from a resource string plus an
        /// optional raw clause from the registry.
        /// </summary>
        private static string GetCommonFilter(CTaskInfo task)
        {
            var result = @"(&(objectClass=user)(objectCategory=person)";
            var uacFilter = AdObjectFlags.UfAccountdisable;
            var needsSmartCard = IsNeedSmartCard(task.Profile);
            if (needsSmartCard)
                uacFilter |= AdObjectFlags.UfSmartcardRequred;

            // Uses the bitwise-AND matching rule, so an account with any of the OR-ed flag bits
            // set is excluded.
            result = string.Format("{0}(!(userAccountControl:1.2.840.113556.1.4.803:={1}))", result, (int)uacFilter);
            if (task.BIgnoreUsersWithoutEmails)
            {
                result = string.Format("{0}(mail=*)", result);
            }

            if (task.BIgnoreNextLogonChangePwdUsers)
            {
                // Leaves out accounts with pwdLastSet 0, meaning accounts that must change their
                // password at next logon.
                result = string.Format("{0}(!(pwdLastSet=0))", result);
            }

            result = string.Format("{0}{1}", result, ResourceStringLoader.GetString(1030565345));
            // In fine-grained-only mode the clause (msDS-ResultantPso=*) is added, so only users
            // with a resulting password settings object match.
            result = string.Format(task.IsWorkOnlyWithFineGrandedPolicies ? "{0}(msDS-ResultantPso=*)" : "{0})", result);
            result = string.Format("{0}({1})", result, GetLDAPFilterChar());
            var rawProvider = GetRawProviderValue(task.Profile);
            if (!string.IsNullOrEmpty(rawProvider))
            {
                // The WMQFilter registry value under the profile is inserted as written, wrapped
                // in one pair of parentheses.
                result = $"{result}({rawProvider})";
            }

            result = $"{result})";
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Common filter: " + result);
            return result;
        }

        #endregion

        #region TracingRegion

        /// <summary>
        /// Writes the filter and the task's filter and threshold settings to the trace log before
        /// the search runs.
        /// </summary>
        private void PrintOutLogForQuery(string strFilter)
        {
            Trace.TraceInformation("Expired pwd strFilter: {0}", strFilter);
            Trace.TraceInformation("NDayExpPeriodAdmNotify: {0}", maxPwdAge);
            var plain = new StringBuilder();
            foreach (var item in taskInfo.NDayExpPeriodNotify)
            {
                plain.AppendFormat("[{0}] ", item);
            }

            Trace.TraceInformation(ResourceStringLoader.GetString(1030567307), plain);
            Trace.TraceInformation("NDayAccountExpPeriod: {0}", maxPwdAge);
            var text = new StringBuilder();
            foreach (var item in taskInfo.NSmsDayExpPeriodNotify)
            {
                text.AppendFormat("[{0}] ", item);
            }

            Trace.TraceInformation(ResourceStringLoader.GetString(1030567307), text);
            Trace.TraceInformation("BFilterByAccountName: {0}", taskInfo.BFilterByAccountName);
            Trace.TraceInformation("LstUsersWildcards: {0}", String.Join(CmdLineParser.Separator, (String[]) taskInfo.LstUsersWildcards.ToArray(typeof(string))));
            Trace.TraceInformation("BFilterByOU: {0}", taskInfo.BFilterByOU);
            Trace.TraceInformation("BFilterByGroup: {0}", taskInfo.BFilterByGroup);
        }

        private void PrintOutQueryResults(SearchResultCollection result)
        {
            var dbg = string.Format("Expired password search time: {0}{1}Results found: {2}", defaultPwdAge, Environment.NewLine, result.Count);
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, dbg);
        }

        #region ProgressMeter
        /// <summary>
        /// Sets the bar's range to the result count, at least 1, and picks a step so the bar
        /// updates about 100 times. Example: 250 results give a step of 2, and 50 results give 0,
        /// which is raised to 1. Without a bar it returns the step already set, which is 1 from
        /// DoQuery.
        /// </summary>
        private int InitProgressMeter(SearchResultCollection result)
        {
            if (Pbar != null)
            {
                Pbar.ShowProgress(ResourceStringLoader.GetString(1030567394));
                Pbar.min = 0;
                Pbar.max = result.Count;
                if (Pbar.max < 1)
                    Pbar.max = 1;
                progressCounter = Pbar.current; //reset counter
                progressStep = Pbar.max / 100; //Pbar updates 100 times
                if (progressStep < 1) progressStep = 1;
            }

            return progressStep;
        }

        private void PrepareProgressMeter()
        {
            if (Pbar != null)
            {
                Pbar.ShowTitle(ResourceStringLoader.GetString(1030567671));
                Pbar.ShowProgress(0, string.Empty);
            }
        }

        /// <summary>
        /// Called once per processed record. It refreshes the display every progressStep records
        /// and once more when the counter reaches the maximum.
        /// </summary>
        private void UpdProcessMeter()
        {
            if (Pbar != null)
            {
                progressCounter++;
                if ((progressCounter % progressStep == 0) | (progressCounter == Pbar.max))
                {
                    Pbar.ShowProgress(progressCounter, $"{Pbar.current} of {Pbar.max}");
                }
            }
        }
        #endregion
        #endregion

        #region  DoQuery analysis and preparation
        private static string GetLDAPFilterChar()
        {
            return ResourceStringLoader.GetString(1030562499);
        }

        /// <summary>
        /// Returns the WMQFilter value under the profile key as text, or null when it is absent.
        /// </summary>
        private static string GetRawProviderValue(string s)
        {
            var _value = HelperFunc.GetRegistryValue(s, "WMQFilter");
            return _value?.ToString();
        }

        /// <summary>
        /// True only when the SetSmartCard registry value parses to exactly 1. A missing or
        /// non-numeric value gives false.
        /// </summary>
        private static bool IsNeedSmartCard(string s)
        {
            var reg = HelperFunc.GetRegistryValue(s, "SetSmartCard");
            if (reg != null && int.TryParse(reg.ToString(), out var res))
                return res == 1;

            return false;
        }

        private static void LogUserAccContUser(SUserInfo suser)
        {
            var dbg = string.Format("{0}{1}Pwd age: {2}", suser.NPwdLastSet, Environment.NewLine, suser.PwdAge);
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, dbg);
        }

        /// <summary>
        /// Works as a lap timer: it logs the time since the previous call and restarts the watch,
        /// so each log line covers only the step just finished.
        /// </summary>
        private static void LogTimeUsageForFunc(Stopwatch sw, string msg)
        {
            sw.Stop();
            TraceExtensions.TraceByLevel(TraceLevel.DataDump, $"{msg}{sw.Elapsed}");
            sw.Reset();
            sw.Start();
        }

        /// <summary>
        /// Tests bit 0x0002 of the userAccountControl value. ProcessRecordForPwdExpiration skips
        /// records with that bit set.
        /// </summary>
        private static bool IsBuiltIn(int nflags)
        {
            var val = nflags;
            const Int32 AdEncTemp = 0x0002;
            return Convert.ToBoolean(val & AdEncTemp);
        }

        private static void GetUserNPwdLastSet(SearchResult res, SUserInfo u)
        {
            // A missing pwdLastSet counts as 0, and the cast expects the value to be a long.
            u.NPwdLastSet = res.Properties.Contains("pwdLastSet") ? (long) res.Properties["pwdLastSet"][0] : 0;
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"pwdLastSet: {u.NPwdLastSet}");
        }

        private static void GetUserNFlags(SearchResult res, SUserInfo u)
        {
            // A missing userAccountControl counts as 0, so no flag bits are set.
            u.NFlags = res.Properties.Contains("userAccountControl") ? (int) res.Properties["userAccountControl"][0] : 0;
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"userAccountControl: {u.NFlags}");
        }

        private static void GetUserSAmAccountName(SearchResult res, SUserInfo u)
        {
            u.SAmAccountName = res.Properties.Contains("sAMAccountName") ? res.Properties["sAMAccountName"][0].ToString() : string.Empty;
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, "sAMAccountName: " + u.SAmAccountName);
        }

        private static List<string> GetSIDArrayFromGroupNameRecursive(string distnName)
        {
            var groups = new List<string>();
            GetSIDArrayFromGroupNameRecursive(distnName, ref groups);
            return groups;
        }

        /// <summary>
        /// Depth-first walk up the memberOf chain. It adds the group's SID and then recurses into
        /// each group it belongs to. A SID already in the list ends that branch, so circular
        /// nesting stops. Any bind or read error is logged, the branch is dropped, and the SIDs
        /// found so far are kept.
        /// </summary>
        private static void GetSIDArrayFromGroupNameRecursive(string distnName, ref List<string> groups)
        {
            try
            {
                var de = LdapFactory.GetDirectoryEntry(string.Format("LDAP://{0}", distnName));
                de.RefreshCache(new[] {
                    "objectSID",
                    "memberOf"
                });
                if (de.Properties.Contains("objectSID"))
                {
                    var sSID = AD_Utils.GetSidString((byte[]) de.Properties["objectSID"].Value);
                    if (groups.Contains(sSID))
                    {
                        return;
                    }

                    groups.Add(sSID);
                    if (de.Properties.Contains("memberOf"))
                    {
                        foreach (string value in de.Properties["memberOf"])
                        {
                            GetSIDArrayFromGroupNameRecursive(value, ref groups);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(string.Format("Fault with resolve group members. {0}", e));
            }
        }

        /// <summary>
        /// Locks on the dictionary and adds the value only when the key is absent, so when two
        /// workers race, the first value stays.
        /// </summary>
        private static void AddIfMissing(IDictionary ht, object key, object value)
        {
            lock (ht)
            {
                if (!ht.Contains(key))
                {
                    ht.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Returns the accountExpires time as local time. The values 0, long.MaxValue and
        /// 9223372032559808511 mean the account has no expiry and map to DateTime.MinValue, which
        /// the rest of the code uses as its "no date" marker. A missing or unreadable value also
        /// gives MinValue.
        /// </summary>
        private static DateTime GetUserAccExpires(SearchResult se)
        {
            try
            {
                if (se.Properties["accountExpires"].Count > 0)
                {
                    var fileTime = (long) se.Properties["accountExpires"][0];
                    return fileTime == 9223372032559808511 || fileTime == long.MaxValue || fileTime == 0 ? DateTime.MinValue : DateTime.FromFileTime(fileTime);
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("Error when check expire time for user {0}, {1}", se.Properties["sAMAccountName"][0], e);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Copies into MProps the first value of each template placeholder attribute the record
        /// has. Keys already in MProps are kept, ad_dayToExpire in any casing is skipped, and
        /// missing attributes only log a warning.
        /// </summary>
        private static void GetPropertyListForTemplates(IEnumerable<string> templateKeys, ref SUserInfo suInfo, SearchResult se)
        {
            foreach (var propertyName in templateKeys.Where(item => !item.Equals("ad_dayToExpire", StringComparison.OrdinalIgnoreCase)))
            {
                if (suInfo.MProps.Contains(propertyName))
                {
                    continue;
                }

                if (string.CompareOrdinal(propertyName, "AD_DayToExpire") == 0)
                {
                    suInfo.MProps[propertyName] = suInfo.NDaysToExp.ToString();
                }
                else if (se.Properties.Contains(propertyName))
                {
                    suInfo.MProps[propertyName] = se.Properties[propertyName][0].ToString();
                }
                else
                {
                    Trace.TraceWarning("User '{0}' does not have required property '{1}'", suInfo.SAmAccountName, propertyName);
                }
            }
        }

        /// <summary>
        /// Returns true at the first wildcard that matches the value case-insensitively. Each
        /// wildcard is trimmed, rewritten into a regular expression by three resource-string
        /// replacements, and put into a resource-string template; an empty pattern is replaced by a
        /// fixed resource string. An empty list returns false.
        /// </summary>
        private static bool IsInList(string value, ArrayList wildcards)
        {
            foreach (string wildcard in wildcards)
            {
                var pattern = wildcard.Trim();
                pattern = pattern.Replace(ResourceStringLoader.GetString(1030562050), ResourceStringLoader.GetString(1030562074));
                pattern = pattern.Replace(ResourceStringLoader.GetString(1030562065), ResourceStringLoader.GetString(1030562537));
                pattern = pattern.Replace(ResourceStringLoader.GetString(1030562528), ResourceStringLoader.GetString(1030562552));
                if (pattern.Length == 0)
                {
                    pattern = ResourceStringLoader.GetString(1030562537);
                }

                if (Regex.IsMatch(value, string.Format(ResourceStringLoader.GetString(1030562511), pattern), RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives DateTime.MinValue for never-expiring passwords, otherwise the local time of
        /// pwdLastSet plus the lifetime. A pwdLastSet of 0 gives the file-time epoch, so the
        /// computed expiry is far in the past.
        /// </summary>
        private static DateTime GetUserPasswordExpires(SUserInfo suser)
        {
            if (suser.BPwsdNwrExpires)
            {
                return DateTime.MinValue;
            }

            TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030562478));
            DateTime lastSet;
            try
            {
                lastSet = DateTime.FromFileTime(suser.NPwdLastSet);
            }
            catch (Exception e)
            {
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, e.ToString());
                try
                {
                    // DateTime.FromFileTime throws for negative values, so the absolute value is
                    // tried next. If that also fails the exception is rethrown and
                    // ProcessRecordForPwdExpiration logs it.
                    lastSet = DateTime.FromFileTime(Math.Abs(suser.NPwdLastSet));
                }
                catch (Exception inner)
                {
                    TraceExtensions.TraceByLevel(TraceLevel.Verbose, inner.ToString());
                    throw;
                }
            }

            TraceExtensions.TraceByLevel(TraceLevel.Verbose, string.Format(ResourceStringLoader.GetString(1030562446), lastSet, Environment.NewLine, suser.PwdAge));
            return lastSet.Add(suser.PwdAge);
        }

        /// <summary>
        /// Reads a template file line by line and collects every {name} placeholder. Example: the
        /// line "Hi {givenName}, {n} days" gives givenName and n. A '}' before any '{' ends the
        /// scan of that line. A file that cannot be read logs an error and returns what was
        /// collected so far.
        /// </summary>
        private static IEnumerable<string> ExtractPropertyFromSms(string fileName)
        {
            var result = new List<string>();
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    foreach (var fileLine in File.ReadAllLines(fileName))
                    {
                        var line = fileLine;
                        int start, end;
                        do
                        {
                            start = line.IndexOf('{');
                            end = line.IndexOf('}');
                            if (start >= 0 && end > start)
                            {
                                result.Add(line.Substring(start + 1, end - start - 1));
                                line = line.Substring(end + 1);
                            }
                        } while (start >= 0 && end > start);
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError(ResourceStringLoader.GetString(1030562406) + e);
                }
            }

            return result;
        }

        /// <summary>
        /// Splits an OU path at slashes that are not preceded by a backslash, keeping the escaped
        /// "\/" in the part. Example: "a\/b/c" gives "a\/b" and "c", and "corp.local/Sales" gives
        /// "corp.local" and "Sales". A leading slash is dropped.
        /// </summary>
        private static string[] GetPositions(string s)
        {
            var rest = s;
            var parts = new List<string>();
            var pos = 0;
            while ((pos = rest.IndexOf('/', pos)) != -1)
            {
                if (pos > 0)
                {
                    if (rest[pos - 1] != '\\')
                    {
                        parts.Add(rest.Substring(0, pos));
                        rest = rest.Substring(pos + 1);
                        pos = 0;
                    }
                    else
                    {
                        pos++;
                    }
                }
                else
                {
                    rest = rest.Substring(1);
                    pos++;
                }
            }

            parts.Add(rest);
            return parts.ToArray();
        }

        private static bool IsNullLogged(object value, string name)
        {
            if (value == null)
            {
                Trace.TraceError(name + ResourceStringLoader.GetString(1030562723));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the registry timeout when it parses as an integer, otherwise 60. Zero or
        /// negative values are not rejected here.
        /// </summary>
        private static int GetNSearchTimeout()
        {
            var timeout = 60;
            var value = HelperFunc.GetRegistryValue(ResourceStringLoader.GetString(1030562740));
            if (value != null && int.TryParse(value.ToString(), out var parsed))
            {
                timeout = parsed;
            }

            return timeout;
        }

        /// <summary>
        /// Sends a processed user to each notification list whose rules it meets: administrator,
        /// account expiry, user mail and SMS, and the manager map. A user can end up in several
        /// lists. The user mail and SMS lists are skipped when no templates or no user list were
        /// given.
        /// </summary>
        private void FillAttribsFromTemplatesCommon(SearchResult res, SUserInfo suInfo)
        {
            if (Program.IsConsoleRun)
            {
                // In console mode every threshold is set to this user's own day count before the
                // checks below, so the threshold comparisons all succeed for this user.
                FillNumOfDays(suInfo);
            }

            LogUserAccContUser(suInfo);

            FillAdminTemplatesParent(suInfo);
            FormAccCont(res, suInfo);

            if (templateFileNames != null)
            {
                if (users != null)
                {
                    FillReportTemplatesParent(res, ref suInfo);
                    FillSmsTemplatesParent(res, ref suInfo);
                }
            }

            GetProcessorMap(suInfo, res);
        }

        /// <summary>
        /// Returns false for users the task excludes. Never-expiring passwords are dropped when
        /// those users are ignored, unless tracking of expiring accounts is on and the account has
        /// an expiry date. Already-expired users are dropped when ignored; with tracking on, an
        /// expired account counts as well.
        /// </summary>
        private bool DoesWantPassingUser(SUserInfo suInfo)
        {
            TraceExtensions.TraceByLevel(TraceLevel.Verbose, string.Format("{0} {1} {2}", suInfo.BPwsdNwrExpires, !taskInfo.BSingleAccountExp, !taskInfo.TrackExpiringUsers));
            if (taskInfo.BIgnorePwdNeveExpUsers)
            {
                if (suInfo.BPwsdNwrExpires)
                {
                    var arg1 = taskInfo.TrackExpiringUsers && suInfo.AccountExpires;
                    if (!arg1)
                    {
                        TraceExtensions.TraceByLevel(TraceLevel.Minimal, ResourceStringLoader.GetString(1030565814));
                        return false;
                    }
                }
            }

            if (taskInfo.BIgnoreExpiredUsers)
            {
                if (suInfo.PasswordExpired || taskInfo.TrackExpiringUsers && suInfo.AccountExpired)
                {
                    Trace.TraceInformation(ResourceStringLoader.GetString(1030565741));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the user to the user list for an SMS notice. In single-threshold mode the first
        /// threshold must be at least the days left. Otherwise the day count must exactly equal one
        /// of the thresholds from index 1 on, and the template at the same index is used. SMS
        /// templates are used when configured, otherwise the mail templates.
        /// </summary>
        private void FillSmsTemplatesParent(SearchResult se, ref SUserInfo suser)
        {
            if (taskInfo.SendSms && Program.MbFullVersion)
            {
                var found = false;
                var passTemplatename = templateFileNames[0];
                if (taskInfo.BSmsSingleUsrExp)
                {
                    if (taskInfo.NSmsDayExpPeriodNotify[0] >= suser.NDaysToExp)
                    {
                        if (taskInfo.UserSmsReportTemplates != null && taskInfo.UserSmsReportTemplates.Any())
                        {
                            passTemplatename = taskInfo.UserSmsReportTemplates[0];
                        }

                        found = true;
                    }
                    else
                    {
                        TraceExtensions.TraceByLevel(TraceLevel.Minimal, string.Format(ResourceStringLoader.GetString(1030565702), suser.NDaysToExp, suser.NPwdLastSet, suser.PwdAge.Days));
                    }
                }
                else
                {
                    var templates = taskInfo.UserSmsReportTemplates != null && taskInfo.UserSmsReportTemplates.Any() ? taskInfo.UserSmsReportTemplates : templateFileNames;
                    // IndexOf starts at index 1, so the first threshold is never matched here.
                    // Example: thresholds {14, 7, 3, 1} and 3 days left give index 2; 14 days left
                    // gives -1, so no SMS.
                    var dtmp = Array.IndexOf(taskInfo.NSmsDayExpPeriodNotify, suser.NDaysToExp, 1);
                    if (dtmp > -1)
                    {
                        found = true;
                        passTemplatename = templates[dtmp];
                        Trace.TraceInformation(ResourceStringLoader.GetString(1030564068), suser.SAmAccountName, taskInfo.NSmsDayExpPeriodNotify[dtmp]);
                    }
                    else
                    {
                        TraceExtensions.TraceByLevel(TraceLevel.Minimal, string.Format(ResourceStringLoader.GetString(1030564013), suser.NDaysToExp, suser.NPwdLastSet, dtmp));
                    }
                }

                if (found)
                {
                    AddUserToUsrSuspectList(users, se, suser, passTemplatename);
                }
            }
        }

        /// <summary>
        /// Adds the user to the user list for a mail notice. In single-threshold mode this requires
        /// user notification, that the account does not expire first while expiry tracking is on,
        /// and that the first threshold is at least the days left. Otherwise an exact match from
        /// threshold index 1 on chooses the template with the same index.
        /// </summary>
        private void FillReportTemplatesParent(SearchResult se, ref SUserInfo suser)
        {
            if (taskInfo.BNotifyUser || taskInfo.BSingleAccountExp)
            {
                var templateIndex = -1;
                var passTemplatename = templateFileNames[0];
                if (taskInfo.BSingleUsrExp)
                {
                    if (taskInfo.BNotifyUser && (!taskInfo.TrackExpiringUsers || !suser.AccountExpiresEarly))
                    {
                        if (taskInfo.NDayExpPeriodNotify[0] >= suser.NDaysToExp)
                        {
                            templateIndex = 0;
                        }
                        else
                        {
                            TraceExtensions.TraceByLevel(TraceLevel.Minimal, $"Actual days to expiration = {suser.NDaysToExp}, attribute value = {suser.NPwdLastSet}, life span = {suser.PwdAge.Days}, Do not notify user as configured");
                        }
                    }
                }
                else
                {
                    var dtmp = Array.IndexOf(taskInfo.NDayExpPeriodNotify, suser.NDaysToExp, 1);
                    if (dtmp != -1)
                    {
                        templateIndex = dtmp;
                        passTemplatename = templateFileNames[templateIndex];
                        Trace.TraceInformation(string.Format(ResourceStringLoader.GetString(1030563850), suser.SAmAccountName, taskInfo.NDayExpPeriodNotify[dtmp]));
                    }
                    else
                    {
                        TraceExtensions.TraceByLevel(TraceLevel.Minimal, string.Format("Actual days to expiration = {0}, attribute value = {1}, life span = {2}, Do not notify user", suser.NDaysToExp, suser.NPwdLastSet, dtmp));
                    }
                }

                if (templateIndex != -1)
                {
                    AddUserToUsrSuspectList(users, se, suser, passTemplatename);
                }
            }
        }

        /// <summary>
        /// Fills the template's placeholder values and appends the user while holding the list's
        /// lock, so concurrent workers don't corrupt the shared ArrayList or List.
        /// </summary>
        private void AddUserToUsrSuspectList(IList lst, SearchResult res, SUserInfo suser, string passTemplatename)
        {
            lock (lst)
            {
                GetPropertyListForTemplates(GetManagedTemplatesFromCache(passTemplatename, false), ref suser, res);
                lst.Add(suser);
            }
        }

        /// <summary>
        /// Queues an account-expiry notice only when single account expiry and tracking are on and
        /// the account expires before the password. The days left must not exceed
        /// NDayAccountExpPeriod.
        /// </summary>
        private void FormAccCont(SearchResult se, SUserInfo suser)
        {
            if (taskInfo.BSingleAccountExp && taskInfo.TrackExpiringUsers && suser.AccountExpiresEarly)
            {
                if (taskInfo.NDayAccountExpPeriod >= suser.NDaysToExp)
                {
                    AddUserToUsrSuspectList(accountExpiresUsers, se, suser, taskInfo.AccountExpTemplate);
                }
                else
                {
                    TraceExtensions.TraceByLevel(TraceLevel.Minimal, string.Format("Actual days to expiration = {0}, attribute value = {1}, life span = {2}, Do not notify user as configured", suser.NDaysToExp, suser.NPwdLastSet, suser.PwdAge.Days));
                }
            }
        }

        /// <summary>
        /// Adds the user to the administrator list when the days left are at or below the
        /// administrator threshold and a list was supplied. The lock guards against the other
        /// workers.
        /// </summary>
        private void FillAdminTemplatesParent(SUserInfo suser)
        {
            if (taskInfo.NDayExpPeriodAdmNotify >= suser.NDaysToExp && adminUsers != null)
            {
                Trace.TraceInformation("{0} used for given admin parent", suser.SAmAccountName);
                lock (adminUsers)
                {
                    adminUsers.Add(suser);
                }
            }
            else
            {
                TraceExtensions.TraceByLevel(TraceLevel.Minimal, string.Format("Actual days to expiration = {0}, attribute value = {1}, life span = {2}, Do not notify admin as configured", suser.NDaysToExp, suser.NPwdLastSet, suser.PwdAge.Days));
            }
        }

        /// <summary>
        /// With no account-name filter every user passes; otherwise the sAMAccountName must match
        /// one of the task's wildcards.
        /// </summary>
        private bool FilterByAccountName(CTaskInfo task, string sAMAccountName)
        {
            if (task.BFilterByAccountName)
            {
                return IsInList(sAMAccountName, taskInfo.LstUsersWildcards);
            }

            return true;
        }

        /// <summary>
        /// Changes the shared task: all thresholds become this user's day count, four entries each
        /// for mail and SMS.
        /// </summary>
        private void FillNumOfDays(SUserInfo suser)
        {
            taskInfo.NDayAccountExpPeriod = suser.NDaysToExp;
            taskInfo.NDayExpPeriodAdmNotify = suser.NDaysToExp;
            taskInfo.NDayExpPeriodNotify = new[]
            {
                suser.NDaysToExp,
                suser.NDaysToExp,
                suser.NDaysToExp,
                suser.NDaysToExp
            };
            taskInfo.NSmsDayExpPeriodNotify = new[]
            {
                suser.NDaysToExp,
                suser.NDaysToExp,
                suser.NDaysToExp,
                suser.NDaysToExp
            };
        }

        /// <summary>
        /// Tests the userAccountControl bit 0x10000, the flag for a password that does not expire.
        /// </summary>
        private bool GetPasswordNeverExpires(int nflags)
        {
            var val = nflags;
            const Int32 AdsUserflagNoExpire = 0x10000;
            return Convert.ToBoolean(val & AdsUserflagNoExpire);
        }

        /// <summary>
        /// Groups users under the first managedBy value of their record when manager notices are on
        /// and the days left are within the administrator threshold. Users without managedBy are
        /// left out of the map.
        /// </summary>
        private void GetProcessorMap(SUserInfo suser, SearchResult se)
        {
            if (taskInfo.BNotifyManagers)
            {
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Adding to Users2InformAboutPwdExpiration  for user: " + suser.SAmAccountName);
                if (suser.NDaysToExp <= taskInfo.NDayExpPeriodAdmNotify)
                {
                    if (se.Properties.Contains("managedBy"))
                    {
                        var key = se.Properties["managedBy"][0].ToString();
                        lock (managers)
                        {
                            if (!managers.Contains(key))
                            {
                                managers.Add(key, new ArrayList());
                            }

                            ((ArrayList) managers[key]).Add(suser);
                        }

                        TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Added to task");
                    }
                }
            }
        }

        private void FormatUserMessage(SearchResult se, SUserInfo suser)
        {
            var message = $"User found for password expiration notify{Environment.NewLine}{suser.SAmAccountName}{Environment.NewLine}{se.Path}{Environment.NewLine}{suser.SID}";
            TraceExtensions.TraceByLevel(TraceLevel.Info, message);
        }

        private void GetSid(SearchResult se, SUserInfo suser)
        {
            try
            {
                // Reads the "objectSid" spelling, which DoQuery keeps in the load list. A missing
                // or invalid value goes to the catch.
                var sid = new SecurityIdentifier((byte[]) se.Properties["objectSid"][0], 0);
                suser.SID = sid.ToString();
            }
            catch
            {
                // Uses a random file name as a placeholder, so two users without a readable SID
                // still get different SID strings.
                suser.SID = "SID_" + Path.GetRandomFileName() + ResourceStringLoader.GetString(1030563604);
            }
        }

        /// <summary>
        /// Returns the password lifetime for one record, or null when none can be found, and the
        /// caller then skips the record. In fine-grained-only mode only the resulting PSO counts.
        /// Otherwise the user's maxPwdAge, or the domain default, is replaced by the PSO's lifetime
        /// when a PSO exists. Exceptions are logged and the value set so far is returned.
        /// </summary>
        private TimeSpan? GetUserPwdSettingUserMaxPwdAge(SearchResult se)
        {
            TimeSpan? lifeSpan;
            lifeSpan = null;
            try
            {
                if (taskInfo.IsWorkOnlyWithFineGrandedPolicies)
                {
                    TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Set max pwd aga as nMaxPwdAge + GrandeBlock");
                    if (se.Properties.Contains("msDS-ResultantPSO"))
                    {
                        lifeSpan = GetActualTime(se.Properties["msDS-ResultantPSO"][0].ToString());
                        TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"Result: {lifeSpan.Value}");
                    }
                    else
                    {
                        TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030564420));
                    }
                }
                else
                {
                    TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Set max pwd aga as nMaxPwdAge or pwdLastSet");
                    if (se.Properties.Contains("maxPwdAge"))
                    {
                        lifeSpan = GetActualTime(se.Properties["maxPwdAge"]);
                        TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"maxPwdAge = {lifeSpan.Value}");
                    }
                    else
                    {
                        lifeSpan = defaultPwdAge;
                    }

                    TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"pwdLastSet = {se.Properties.Contains("maxPwdAge")}");
                    // A MinValue lifetime, which GetActualTime returns when the stored value is
                    // long.MinValue, is not replaced by the PSO.
                    if (lifeSpan.Value != TimeSpan.MinValue && se.Properties.Contains("msDS-ResultantPSO"))
                    {
                        TraceExtensions.TraceByLevel(TraceLevel.Verbose, "Grand block method progress");
                        lifeSpan = GetActualTime(se.Properties["msDS-ResultantPSO"][0].ToString());
                        TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"Result: {lifeSpan.Value}");
                    }

                    TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"msDS-ResultantPSO = {se.Properties.Contains("msDS-ResultantPSO")}");
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error when check user password expire time" + e);
            }

            return lifeSpan;
        }

        /// <summary>
        /// Fills the mail addresses, SMS address, raw properties and SID in that order, logging the
        /// time each step takes.
        /// </summary>
        private void SmsInform(SearchResult se, SUserInfo suser)
        {
            var timer = new Stopwatch();
            timer.Start();

            GetUserNTAcount(se, suser);
            LogTimeUsageForFunc(timer, "GetUserMailBoxes2");

            GetSmtp(se, suser);
            LogTimeUsageForFunc(timer, ResourceStringLoader.GetString(1030564634));

            GetUserOtherProps(se, suser);
            LogTimeUsageForFunc(timer, ResourceStringLoader.GetString(1030567137));

            GetSid(se, suser);
            LogTimeUsageForFunc(timer, ResourceStringLoader.GetString(1030567111));
        }

        /// <summary>
        /// Copies the first value of every loaded attribute into CustomProperties and records the
        /// parent container. A repeated name makes Add throw ArgumentException; the catch logs it
        /// and the properties after it are not copied.
        /// </summary>
        private void GetUserOtherProps(SearchResult se, SUserInfo suser)
        {
            suser.CustomProperties = new Dictionary<string, string>(se.Properties.Count);
            suser.Parent = GetParentNameByRecordPath(se.Path);
            if (suser.Parent == null)
            {
                Trace.TraceWarning($"User without parent: {se.Path}");
            }

            TraceExtensions.TraceByLevel(TraceLevel.Verbose, "User's properties");

            try
            {
                if (se.Properties.PropertyNames != null)
                    foreach (string name in se.Properties.PropertyNames)
                    {
                        suser.CustomProperties.Add(name, se.Properties[name][0].ToString());
                    }
            }
            catch (ArgumentException e)
            {
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, e.ToString());
            }
        }

        private string GetParentNameByRecordPath(string recordPath)
        {
            var path = recordPath;
            int index;
            int keyzero;
            do
            {
                index = recordPath.IndexOf(",", StringComparison.Ordinal);
                keyzero = recordPath.IndexOf("\\,", StringComparison.Ordinal) + 1;
                recordPath = recordPath.Substring(index + 1);
            } while (index == keyzero);

            index = keyzero = 0;
            do
            {
                index = recordPath.IndexOf(",", index + 1, StringComparison.Ordinal);
                keyzero = recordPath.IndexOf("\\,", keyzero, StringComparison.Ordinal) + 1;
            } while (index == keyzero);

            if (index > 0)
                path = recordPath.Substring(0, index);
            if (path.StartsWith("CN={"))
                path = null;
            return path;
        }

        /// <summary>
        /// Reads the configured SMS address property. A value without '@' gets '@' and StrProvider
        /// appended, and a missing property gives an empty string.
        /// </summary>
        private void GetSmtp(SearchResult sr, SUserInfo suser)
        {
            if (taskInfo.SendSms && !string.IsNullOrEmpty(taskInfo.StrPropertyForEmailAdress))
            {
                if (sr.Properties.Contains(taskInfo.StrPropertyForEmailAdress))
                {
                    suser.EmailNameFromProperty = sr.Properties[taskInfo.StrPropertyForEmailAdress][0].ToString();
                    if (!suser.EmailNameFromProperty.Contains("@"))
                        suser.EmailNameFromProperty = suser.EmailNameFromProperty + "@" + taskInfo.StrProvider;
                }
                else
                {
                    suser.EmailNameFromProperty = string.Empty;
                }
            }
        }

        /// <summary>
        /// Builds the address list: the first mail value, then in the full version any entries from
        /// the first proxyAddresses value whose prefix matches StrNotifyEmailType plus ':' ignoring
        /// case, with that prefix removed. Example: type "smtp" turns "SMTP:x" into "x". A user
        /// without mail gets an empty array.
        /// </summary>
        private void GetUserNTAcount(SearchResult res, SUserInfo u)
        {
            if (res.Properties.Contains("mail") && res.Properties["mail"].Count > 0)
            {
                var tmpList = new List<string> {res.Properties["mail"][0].ToString()};
                if (Program.MbFullVersion)
                    if (!string.IsNullOrEmpty(Program.StrNotifyEmailType) && res.Properties.Contains("proxyAddresses") && res.Properties["proxyAddresses"].Count > 0)
                    {
                        // The first value may be a single string or an object array, so both
                        // shapes are turned into a string array.
                        var list = res.Properties["proxyAddresses"][0].GetType().IsArray
                            ? Array.ConvertAll((object[]) res.Properties["proxyAddresses"][0], x => (string) x)
                            : new[] {(string) res.Properties["proxyAddresses"][0]};

                        tmpList.AddRange(list
                            .Where(i => i.ToLower()
                                .StartsWith(string.Format("{0}:",
                                    Program.StrNotifyEmailType.ToLower())))
                            .Select(i => i.Substring(Program.StrNotifyEmailType.Length + 1)));
                    }

                u.SEmail = tmpList.ToArray();
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"mail: {u.SEmail}");
            }
            else
            {
                u.SEmail = new string[0];
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, "sending email properties not found");
            }
        }

        /// <summary>
        /// Returns true when the record should be skipped: group filtering is on and neither the
        /// user's own SID nor the SID of any group it belongs to, directly or through nesting, is
        /// in LstGroups. It returns false when group filtering is off.
        /// </summary>
        private bool IsUserMemberOfFilterGroup(SearchResult se)
        {
            if (!taskInfo.BFilterByGroup)
                return false;

            var de = se.GetDirectoryEntry();
            de.RefreshCache(new[] {"objectSID", "memberOf"});
            var flag = false;
            if (de.Properties.Contains("objectSID"))
            {
                var enumerable = ((IEnumerable) de.Properties["objectSID"]).Cast<byte[]>()
                    .Select(AD_Utils.GetSidString);
                // The user's own SID is compared ignoring case, while the nested-group check below
                // uses an exact List.Contains.
                flag = taskInfo.LstGroups.Cast<string>()
                    .Any(arg => enumerable.Any(x => arg.Equals(x, StringComparison.OrdinalIgnoreCase)));

                if (!flag && de.Properties.Contains("memberOf"))
                {
                    // Here we check all user member of group
                    foreach (string groupDistName in de.Properties["memberOf"])
                    {
                        if (!groupSidCache.ContainsKey(groupDistName))
                        {
                            // The recursive lookup runs outside any lock, so two workers may
                            // resolve the same group; AddIfMissing keeps the first result.
                            var item = GetSIDArrayFromGroupNameRecursive(groupDistName);
                            AddIfMissing(groupSidCache, groupDistName, item);
                        }

                        flag = taskInfo.LstGroups.Cast<string>()
                            .Any(arg => groupSidCache[groupDistName].Contains(arg));
                        if (flag)
                            break;
                    }
                }
            }

            return !flag;
        }
        #endregion

        #region for ReportTemplate.cs
        /// <summary>
        /// Returns the template's custom property keys. Keys starting with a resource-string prefix
        /// lose their first seven characters. A null path gives an empty list.
        /// </summary>
        private static List<string> GetPropertiesTemplates(string managerReportTemplatePath)
        {
            if (managerReportTemplatePath == null)
            {
                return new List<string>();
            }

            var mailReport = CReport.GetMailReport(managerReportTemplatePath, true);
            var properties = new List<string>(mailReport.CustomProperties.Keys.Count);
            TraceExtensions.TraceByLevel(TraceLevel.Detailed, "Templates2 props, file name:" + managerReportTemplatePath);
            using (var item = mailReport.CustomProperties.Keys.GetEnumerator())
            {
                while (item.MoveNext())
                {
                    var value = item.Current;
                    properties.Add(value.StartsWith(ResourceStringLoader.GetString(1030562365), StringComparison.OrdinalIgnoreCase) ? value.Substring(7) : value);
                    TraceExtensions.TraceByLevel(TraceLevel.Detailed, value);
                }
            }

            return properties;
        }

        /// <summary>
        /// Returns the placeholder names from a template's subject and header, using a localized
        /// default for an empty subject or header. Example key: "a.tpl_False". The whole lookup,
        /// including loading the template, runs under the cache lock so each key is loaded once.
        /// </summary>
        private IEnumerable<string> GetManagedTemplatesFromCache(string report, bool isSms)
        {
            var key = string.Format("{0}_{1}", report, isSms);
            lock (templatePropertiesCache)
            {
                if (!templatePropertiesCache.TryGetValue(key, out var value))
                {
                    var template = CReport.GetMailReport(report, isSms);
                    var header = string.IsNullOrEmpty(template.Header) ? ResourceStrings.GetLocalizedString58() : template.Header;
                    value = ExtractProperty((string.IsNullOrEmpty(template.Subject) ? ResourceStrings.GetLocalizedString58() : template.Subject) + header);
                    templatePropertiesCache.Add(key, value);
                }

                return value;
            }
        }

        /// <summary>
        /// Loads the exclusion patterns from pg-procList.ini beside the assembly, ignoring lines
        /// that start with ';'. Because of the early return the file is read only until a pattern
        /// has been loaded. When the file does not exist, it is created with a single ';' comment
        /// line, so nothing is excluded.
        /// </summary>
        private void C_GetProcList()
        {
            if (excludedPaths.Count > 0) return;
            var procList = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "pg-procList.ini");
            if (File.Exists(procList))
            {
                using (var sr = new StreamReader(procList))
                {
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        if (line == null)
                            continue;
                        Trace.WriteLine(line);
                        if (!line.StartsWith(";"))
                            excludedPaths.Add(line);
                    }
                }
            }
            else
            {
                using (var sw = new StreamWriter(procList))
                {
                    sw.Write(";c_ad_20200101.exe");
                }
            }
        }

        /// <summary>
        /// Binds to the OU, or to the domain with SSL requested when no OU is given, and returns a
        /// paged searcher using the configured timeout. A bind failure is logged, stored in
        /// SLastError and gives null.
        /// </summary>
        private DirectorySearcher GetDirectoryEntryByOrganizationUnitForDaysExp(CTaskInfo tiInternal, String OrganizationUnitName)
        {
            try
            {
                var useSSL = false;
                if (OrganizationUnitName == null)
                {
                    OrganizationUnitName = tiInternal.StrDomainName;
                    useSSL = true;
                }

                var de = LdapFactory.GetDirectoryEntryByOrganizationUnit(tiInternal, OrganizationUnitName, useSSL);
                // A PageSize of 1000 makes FindAll fetch results page by page.
                return new DirectorySearcher(de) { PageSize = 1000, ClientTimeout = new TimeSpan(0, 0, NSearchTimeout) };
            }
            catch (Exception entryIx)
            {
                Trace.TraceError(entryIx.ToString());
                SLastError = entryIx.Message;
                return null;
            }
        }

        /// <summary>
        /// Rebuilds a slash path as a distinguished name, innermost OU first. Example:
        /// "corp.local/Sales/East" gives "OU=East,OU=Sales,DC=corp,DC=local". Commas inside an OU
        /// name are escaped as "\,".
        /// </summary>
        private static string GetCorrectOUName(string s)
        {
            var lst = GetPositions(s);
            if (lst.Length < 2)
            {
                throw new Exception(ResourceStrings.GetLocalizedString64());
            }

            var newOUAcc = string.Empty;
            for (var pos = lst.Length - 1; pos >= 0; pos--)
                if (pos == 0)
                {
                    var l1 = lst[pos].Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
                    for (var j = 0; j < l1.Length; j++)
                        newOUAcc += string.Format("DC={0}{1}", l1[j], (j == l1.Length - 1 ? string.Empty : ","));
                }
                else
                {
                    newOUAcc += string.Format("OU={0}", lst[pos]).Replace(",", "\\,");
                    newOUAcc += ",";
                }

            if (lst.Length == 2)
            {
                // A single top-level container named builtin, users or domain controllers gets CN=
                // instead of OU=, so "corp.local/Users" gives "CN=Users,DC=corp,DC=local".
                if (lst[1].Equals("builtin", StringComparison.OrdinalIgnoreCase)
                    || lst[1].Equals("users", StringComparison.OrdinalIgnoreCase)
                    || lst[1].Equals("domain controllers", StringComparison.OrdinalIgnoreCase))
                    newOUAcc = newOUAcc.Replace("OU=", "CN=");
            }

            return newOUAcc;
        }

        /// <summary>
        /// Finds the lifetime for a msDS-ResultantPSO value. When the first value is an array of
        /// PSO paths, it reads each object's precedence attribute and keeps the lowest precedence;
        /// on a tie the shorter lifetime wins. The result is cached per collection object.
        /// </summary>
        private TimeSpan GetActualTime(ResultPropertyValueCollection values)
        {
            var domain = taskInfo.StrDomainName;
            if (domain.Contains(ResourceStringLoader.GetString(1030567909)))
            {
                domain = domain.Substring(0, domain.IndexOf(ResourceStringLoader.GetString(1030567909), StringComparison.Ordinal));
            }

            if (psoValuesCache.ContainsKey(values))
            {
                return psoValuesCache[values];
            }

            TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030567933));
            TimeSpan result;
            if (values[0] is Array)
            {
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030567880));
                var minPrecedence = int.MaxValue;
                var bestPath = string.Empty;
                var paths = (object[]) values[0];
                for (var i = 0; i < paths.Length; i++)
                {
                    var path = paths[i].ToString();
                    TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030567851) + path);
                    using (var entry = LdapFactory.GetDirectoryEntry(string.Format(ResourceStringLoader.GetString(1030567869), domain, EscapeLdapPsoPath(path))))
                    {
                        var precedence = (int) entry.Properties[ResourceStringLoader.GetString(1030567816)].Value;
                        if (precedence < minPrecedence)
                        {
                            minPrecedence = precedence;
                            bestPath = path;
                            // A new lowest precedence becomes the best path without comparing
                            // lifetimes; only equal precedences compare lifetimes, which go
                            // through the path cache.
                            continue;
                        }

                        if (precedence == minPrecedence && GetActualTime(path) < GetActualTime(bestPath))
                        {
                            bestPath = path;
                        }
                    }
                }

                result = GetActualTime(bestPath);
                AddIfMissing(psoValuesCache, values, result);
                return result;
            }

            TraceExtensions.TraceByLevel(TraceLevel.Verbose, string.Format(ResourceStringLoader.GetString(1030567778), values[0]));
            result = GetActualTime(values[0].ToString());
            AddIfMissing(psoValuesCache, values, result);
            return result;
        }

        /// <summary>
        /// Binds to a password settings object through a resource-string LDAP format and reads its
        /// lifetime attribute as a COM large integer, caching the result per full path. An object
        /// without the attribute throws. An empty value returns maxPwdAge.
        /// </summary>
        private TimeSpan GetActualTime(string psoPath)
        {
            try
            {
                var domain = taskInfo.StrDomainName;
                if (domain.Contains(ResourceStringLoader.GetString(1030567909)))
                {
                    domain = domain.Substring(0, domain.IndexOf(ResourceStringLoader.GetString(1030567909), StringComparison.Ordinal));
                }

                TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030567748) + psoPath);
                psoPath = string.Format(ResourceStringLoader.GetString(1030567869), domain, EscapeLdapPsoPath(psoPath));
                if (psoCache.ContainsKey(psoPath))
                {
                    return psoCache[psoPath];
                }

                TraceExtensions.TraceByLevel(TraceLevel.Verbose, ResourceStringLoader.GetString(1030567719) + psoPath);
                using (var entry = LdapFactory.GetDirectoryEntry(taskInfo, psoPath))
                {
                    var attributeName = ResourceStringLoader.GetString(1030567695);
                    if (!entry.Properties.Contains(attributeName))
                    {
                        entry.RefreshCache(new[] { attributeName });
                    }

                    if (!entry.Properties.Contains(attributeName))
                    {
                        var message = ResourceStringLoader.GetString(1030567697) + psoPath;
                        Trace.WriteLine(ResourceStringLoader.GetString(1030566063) + message);
                        throw new Exception(message);
                    }

                    var valueEnumerator = entry.Properties[attributeName].GetEnumerator();
                    if (valueEnumerator.MoveNext())
                    {
                        var largeInteger = (LargeIntegerClass) Marshal.CreateWrapperOfType(valueEnumerator.Current, typeof(LargeIntegerClass));
                        // Joins the high and low 32-bit halves into one value and negates it,
                        // because the directory stores the interval as a negative number.
                        var ticks = -(((long) largeInteger.HighPart << 32) + largeInteger.LowPart);
                        var trace = string.Format(ResourceStringLoader.GetString(1030566074), ticks);
                        try
                        {
                            trace += string.Format(ResourceStringLoader.GetString(1030566024), new TimeSpan(ticks));
                        }
                        catch (Exception e)
                        {
                            trace += string.Format(ResourceStringLoader.GetString(1030566036), e);
                        }

                        TraceExtensions.TraceByLevel(TraceLevel.Verbose, trace);
                        Marshal.ReleaseComObject(largeInteger);
                        // In unchecked arithmetic, negating long.MinValue leaves it unchanged, so
                        // that stored value becomes TimeSpan.MinValue here;
                        // GetUserPwdSettingUserMaxPwdAge checks for MinValue.
                        var result = ticks == long.MinValue ? TimeSpan.MinValue : new TimeSpan(ticks);
                        AddIfMissing(psoCache, psoPath, result);
                        return result;
                    }

                    return maxPwdAge;
                }
            }
            catch
            {
                // Stores maxPwdAge for the failing path before rethrowing, so later lookups of the
                // same path return it from the cache without an error.
                AddIfMissing(psoCache, psoPath, maxPwdAge);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Copies properties of each administrator-list user's parent container into
        /// CustomParentProperties. It collects the distinct Parent values, searches for all of them
        /// with one OR filter, and gives each found entry's first attribute values to every user
        /// whose Parent equals the entry's Name. A null list, null property names, or no parents
        /// end it early.
        /// </summary>
        private void FillGroupManagers(ArrayList admlstUsersPassExpInternal, string[] propertiesToLoad)
        {
            if (IsNullLogged(admlstUsersPassExpInternal, ResourceStringLoader.GetString(1030566000)))
            {
                return;
            }

            if (IsNullLogged(propertiesToLoad, ResourceStringLoader.GetString(1030565956)))
            {
                return;
            }

            var arrOu2Find = new List<string>(admlstUsersPassExpInternal.Count);
            try
            {
                foreach (SUserInfo suser in admlstUsersPassExpInternal)
                {
                    if (suser == null)
                    {
                        Trace.TraceError("null item found in list recordUsrPwdExp");
                        continue;
                    }

                    if (suser.Parent != null && !arrOu2Find.Contains(suser.Parent))
                    {
                        arrOu2Find.Add(suser.Parent);
                    }
                }

                if (arrOu2Find.Count < 1)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Failed to extract OUs: " + e.Message);
                throw;
            }

            var sb1 = new StringBuilder();
            try
            {
                try
                {
                    // The builder's starting capacity is about 20 characters per OU.
                    sb1 = new StringBuilder(20 * arrOu2Find.Count);
                }
                catch
                {
                    throw new Exception(string.Format("failed to operate with OU data, current OUs count = {0}", 20 * arrOu2Find.Count));
                }

                sb1.Append("(|");
                foreach (var ou in arrOu2Find)
                {
                    sb1.Append('('); sb1.Append(ou); sb1.Append(')');
                }
                sb1.Append(')');
            }
            catch (Exception)
            {
                throw new Exception(string.Format(ResourceStringLoader.GetString(1030566336), sb1.Length));
            }

            // Example: parents "OU=Sales" and "OU=East" give "(|(ou=sales)(ou=east))".
            var filterFinal = sb1.ToString().ToLower();

            try
            {
                var dserch = new DirectorySearcher(LdapFactory.GetDirectoryEntry(taskInfo))
                {
                    PageSize = 1000,
                    ClientTimeout = new TimeSpan(0, 0, Convert.ToInt32(NSearchTimeout)),
                    Filter = filterFinal
                };
                foreach (var searchResult in dserch.FindAll()
                    .Cast<SearchResult>()
                    .Select(x => x.GetDirectoryEntry()))
                {
                    searchResult.RefreshCache(propertiesToLoad);
                    // The entry Name is compared with Parent case-sensitively, so both must have
                    // the same casing to match.
                    foreach (var item in admlstUsersPassExpInternal.Cast<SUserInfo>().Where(x => x != null && searchResult.Name == x.Parent))
                    {
                        item.CustomParentProperties = new Dictionary<string, string>(searchResult.Properties.Count);
                        foreach (string name in searchResult.Properties.PropertyNames)
                        {
                            try
                            {
                                if (searchResult.Properties[name] == null)
                                    continue;
                                if (searchResult.Properties[name].Count <= 0)
                                    continue;
                                item.CustomParentProperties.Add(name, searchResult.Properties[name][0].ToString());
                            }
                            catch (COMException ex)
                            {
                                Trace.TraceError(string.Format("Error when work with grunp managers\r\n {0}", ex));
                            }
                        }
                    }
                }
            }
            catch (Exception comEx)
            {
                Trace.TraceError(string.Format("Error when work with grunp managers\r\n {0}", comEx));
            }
        }

        /// <summary>
        /// One worker step: it pops a record under the lock and processes it outside the lock, so
        /// other workers can take records meanwhile. An empty stack does nothing.
        /// </summary>
        private void Job()
        {
            SearchResult res = null;
            lock (pendingResults)
            {
                if (pendingResults.Count > 0)
                {
                    res = pendingResults.Pop();
                }
            }

            if (res != null)
                ProcessRecordForPwdExpiration(res);
        }

        /// <summary>
        /// Per-record pipeline. It skips records on the exclusion list, the 0x0002 flag, the
        /// account-name filter, a missing lifetime, the passing rules and the group filter, in that
        /// order. Cheaper checks come before the directory lookups of the group filter. Survivors
        /// get their addresses and properties filled and are sent to the notification lists. Any
        /// exception is logged, so one bad record doesn't stop the worker thread.
        /// </summary>
        private void ProcessRecordForPwdExpiration(SearchResult se)
        {
            var filePath = excludedPaths.FirstOrDefault(p => AD_Utils.IsInWildcards(se.Path, p));
            if (filePath != null)
            {
                TraceExtensions.TraceByLevel(TraceLevel.Verbose, $"User's ({se.Path}) expiration from process({filePath}) don't  registered");
                return;
            }

            try
            {
                var timer = new Stopwatch();
                timer.Start();
                // The progress meter advances for every record that passes the exclusion check,
                // including records skipped later.
                UpdProcessMeter();
                LogTimeUsageForFunc(timer, "Process");
                var suser = new SUserInfo();
                GetUserNFlags(se, suser);
                LogTimeUsageForFunc(timer, "BeginStep");
                if (IsBuiltIn(suser.NFlags))
                {
                    TraceExtensions.TraceByLevel(TraceLevel.Minimal, "ignore built in account");
                    return;
                }

                GetUserSAmAccountName(se, suser);
                LogTimeUsageForFunc(timer, "GetUserSAmAccountName");
                var filtrOk = FilterByAccountName(taskInfo, suser.SAmAccountName);
                if (!filtrOk)
                {
                    Trace.TraceInformation(ResourceStringLoader.GetString(1030565601));
                    return;
                }

                TimeSpan? accExpires = GetUserPwdSettingUserMaxPwdAge(se);
                if (!accExpires.HasValue) return;
                FormUser(se, suser, accExpires.Value);
                LogTimeUsageForFunc(timer, "FormUser");

                if (!DoesWantPassingUser(suser)) return;

                if (IsUserMemberOfFilterGroup(se)) return;
                LogTimeUsageForFunc(timer, "IsUserMemberOfFilterGroup");
                SmsInform(se, suser);
                LogTimeUsageForFunc(timer, ResourceStringLoader.GetString(1030565475));
                FormatUserMessage(se, suser);
                LogTimeUsageForFunc(timer, ResourceStringLoader.GetString(1030565446));
                FillAttribsFromTemplatesCommon(se, suser);
                LogTimeUsageForFunc(timer, ResourceStringLoader.GetString(1030565421));
            }
            catch (Exception e)
            {
                Trace.TraceError($"Processing exception {e}");
            }
        }

        /// <summary>
        /// Works out the expiry state. Never-expiring passwords get a MinValue lifetime and a
        /// MinValue expiry date. The account counts as expiring early when it has an expiry date
        /// that comes before the password's, or the password never expires. The day count comes
        /// from whichever date applies, is cut to whole days and is never below 0.
        /// </summary>
        private void FormUser(SearchResult se, SUserInfo suser, TimeSpan pwdAge)
        {
            GetUserNPwdLastSet(se, suser);
            suser.PwdAge = pwdAge;
            suser.BPwsdNwrExpires = GetPasswordNeverExpires(suser.NFlags);
            if (suser.BPwsdNwrExpires) suser.PwdAge = TimeSpan.MinValue;

            var AccExpires = GetUserAccExpires(se);
            var PassExpires  = GetUserPasswordExpires(suser);

            suser.PasswordExpired = PassExpires != DateTime.MinValue && PassExpires < DateTime.Now;
            suser.AccountExpires = AccExpires != DateTime.MinValue;
            suser.AccountExpired = AccExpires != DateTime.MinValue && AccExpires < DateTime.Now;
            suser.AccountExpiresEarly = AccExpires != DateTime.MinValue && (suser.BPwsdNwrExpires || AccExpires < PassExpires);
            // Example: with tracking on, the account expiring in 5.6 days and the password in 20,
            // the account date is used and the count is 5. A date in the past gives a negative
            // span, which is stored as 0.
            var tmp = (taskInfo.TrackExpiringUsers && suser.AccountExpiresEarly ? AccExpires : PassExpires) - DateTime.Now;
            suser.NDaysToExp = tmp.Days < 0 ? 0 : tmp.Days;
        }
    }
}
