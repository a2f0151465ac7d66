/*
 * Counts, per snapshot, three local-account risks: user accounts not covered by a configured
 * account filter, a LocalComputerGroup object named Administrator whose SID ends in 500, and such
 * an object that carries a Disabled property. Start reads the filter from risk settings, builds
 * one regex from it and clears the counters. StartSnapshot then opens a snapshot on each counter,
 * Inspect is called for each object value, and FinishSnapshot logs counters that saw no relevant
 * object. The three RiskCounter fields are shared by all these calls, and GetResult hands back
 * those same instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SCMLib.StaticReports.DataBase.ConfRep.Inspector;
using SCMLib.StaticReports.DataBase;
using SCMLib.StateInTime.Library.EllavanLogging;

namespace SCMLib.RiskAssessment.Calculators
{
    public class LocalUsersAndGroupsRiskCalculators : IRiskCalculator, IConfRepObjectValueInspector
    {
        private readonly RiskCounter notApprovedLocalUsersAndGroupsCounter = new RiskCounter("Users outside group");
        private readonly RiskCounter notApprovedAdministratorsCounter = new RiskCounter("Untrusted administrators");
        private readonly RiskCounter defaultAdministratorIsChangedCounter = new RiskCounter("Administrator is changed");
        /// <summary>
        /// Default filter entries, used when the settings supply none; each entry becomes one
        /// alternative in the compiled regex.
        /// </summary>
        private static readonly string[] ValidMemberNames = new[]
                                                                    {
                                                                        "SamAccountName",
                                                                        @"AccountSid"
                                                                    };
        private string[] groupForAccountFilter = ValidMemberNames;
        /// <summary>
        /// Alternation regex built by Start. It stays null until Start sees a non-empty filter
        /// list, and while it is null every account that reaches the filter check counts as not
        /// approved.
        /// </summary>
        private string groupForAccountFilterCompiled;
        private readonly ITraceLogger logger;
        private IRiskSettings riskSettings;

        /// <param name="riskSettings"></param>
        /// <param name="trace"></param>
        public LocalUsersAndGroupsRiskCalculators(IRiskSettings riskSettings, ITraceLogger trace)
        {
            this.riskSettings = riskSettings;
            logger = trace;
        }



        private static string mpLocalUsersAndGroupsFilterForAccount = "Risk Factors/LocalUsersAndGroups/FilterByAccount";

        #region IRiskCalculator Members

        /// <summary>
        /// Method can initializes all variables of a class insted of its constructor. Reason: method IRiskCalculator.Start().
        /// </summary>
        public void Start()
        {
            // A null result from settings keeps the current list, so the defaults, or the entries
            // from an earlier Start, stay in force.
            groupForAccountFilter =
                riskSettings.GetRiskCounterParameters(notApprovedLocalUsersAndGroupsCounter.Name, LocalUsersAndGroupsRiskCalculators.mpLocalUsersAndGroupsFilterForAccount)
                ?? groupForAccountFilter;

            // An empty list leaves the compiled regex at its previous value, which is null if
            // Start never built one.
            if (groupForAccountFilter.Length != 0)
            {
                this.groupForAccountFilterCompiled =
                    groupForAccountFilter
                    .Aggregate(string.Empty, (a, b) =>
                    {
                        // Entries are split on backslash or slash; only the first two parts are
                        // used, as domain and account.
                        var strs = b.Split(new[] { '\\', '/' });
                        // Dots, plus signs and asterisks are stripped from the domain before
                        // escaping, so the entry "A.B\x" yields the domain "AB".
                        var domainFilter = strs.Length > 1
                                ? Regex.Escape(Regex.Replace(strs[0], "[\\.\\+\\*]", string.Empty))
                                : string.Empty;

                        // Without a domain, "^" requires the separator to sit at the very start of
                        // the name.
                        if (domainFilter == string.Empty)
                            domainFilter = "^";

                        var accountFilter = Regex.Escape(strs[strs.Length > 1 ? 1 : 0]);
                        // Each entry adds "(domain)[\\/|]account|", where the separator may be a
                        // backslash, slash or pipe. For the entries "DOM\svc" and "svc", the
                        // result after trimming the last pipe is
                        // "(DOM)[\\\/\|]svc|(^)[\\\/\|]svc".
                        return
                            a +=
                            "(" + domainFilter + @")[\\\/\|]" + accountFilter + @"|";
                    })
                    .ToString()
                    .TrimEnd('|');
            }

            logger.TraceInformation($"Checking for {this.groupForAccountFilterCompiled}");

            // The counters are reset, so a repeated Start begins again from zero totals.
            notApprovedLocalUsersAndGroupsCounter.Clear();
            notApprovedAdministratorsCounter.Clear();
            defaultAdministratorIsChangedCounter.Clear();
        }

        /// <param name="itemName"></param>
        /// <param name="computerName"></param>
        public void StartSnapshot(string itemName, string computerName)
        {
            // Each counter adds one to its total and reopens its once-per-snapshot flags, so
            // Inspect can count each risk at most once in this snapshot.
            notApprovedLocalUsersAndGroupsCounter.CountTotalValue();
            notApprovedAdministratorsCounter.CountTotalValue();
            defaultAdministratorIsChangedCounter.CountTotalValue();
        }

        /// <param name="itemName"></param>
        /// <param name="computerName"></param>
        public void FinishSnapshot(string itemName, string computerName)
        {
            // IsMaxValueCounted stays false when Inspect saw no object of the type this counter
            // checks in the snapshot.
            if (!notApprovedLocalUsersAndGroupsCounter.IsMaxValueCounted)
            {
                logger.TraceInformation($@"Snapshot {computerName} has no matches (users outside group).");
            }
            if (!notApprovedAdministratorsCounter.IsMaxValueCounted
                || !defaultAdministratorIsChangedCounter.IsMaxValueCounted)
            {
                logger.TraceInformation($@"Snapshot {computerName} is not full for administrator counters.");

            }
        }

        /// <param name="confRepObjectValue"></param>
        /// <returns></returns>
        public bool Inspect(IConfRepObjectValue2 confRepObjectValue)
        {
            var conf = confRepObjectValue.ConfRepObject;
            
            // Once an unapproved account is counted in this snapshot, later userAccount objects
            // are not examined.
            if (!notApprovedLocalUsersAndGroupsCounter.IsValueCounted)
            {
                if (conf.ObjectType == "userAccount")
                {
                    // Any userAccount marks the snapshot as applicable, whether or not a risk is
                    // then found.
                    notApprovedLocalUsersAndGroupsCounter.CountMaxValueOnce();

                    var accountName = (confRepObjectValue.PropertyValues.Where(p => p.ObjectProperty.ObjectOriginalPropertyName.Equals("SamAccountName", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault())?.Value;

                    // Only names that match this pattern go on to the CN check; objects without a
                    // SamAccountName are skipped.
                    if (accountName != null
                        && Regex.IsMatch(accountName, @"(^(S-\d+-)?(\d+)?[\\-xX$]{0,4})$", RegexOptions.IgnoreCase))
                    {
                        var fullServiceName = (confRepObjectValue.PropertyValues.Where(p => p.ObjectProperty.ObjectOriginalPropertyName.Equals("CN", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault())?.Value;
                        //accounts for excluding

                        if (fullServiceName != null && (null == groupForAccountFilterCompiled || !Regex.IsMatch(fullServiceName, groupForAccountFilterCompiled, RegexOptions.IgnoreCase)))
                        {
                            // Counted when the CN does not match the compiled filter, or when no
                            // filter was compiled; a missing CN counts nothing.
                            notApprovedLocalUsersAndGroupsCounter.CountValueOnce();
                            logger.TraceInformation($"{notApprovedLocalUsersAndGroupsCounter.Name}\t{fullServiceName}");
                        }
                    }
                }
            }

            if (conf.ObjectType == "LocalComputerGroup")
            {
                notApprovedAdministratorsCounter.CountMaxValueOnce();
                defaultAdministratorIsChangedCounter.CountMaxValueOnce();

                // Unlike the user check, this CN lookup compares the property name
                // case-sensitively.
                var objName = confRepObjectValue.PropertyValues.FirstOrDefault(p => p.ObjectProperty.ObjectOriginalPropertyName == "CN");

                if ("Administrator".Equals(objName?.Value, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The object SID must end in 500; this check is skipped once it has counted in
                    // this snapshot.
                    if (!notApprovedAdministratorsCounter.IsValueCounted && Regex.IsMatch(confRepObjectValue.ConfRepObject.ObjectSid, @"(500)$"))
                    {
                        notApprovedAdministratorsCounter.CountValueOnce();
                        logger.TraceInformation(notApprovedAdministratorsCounter.Name + "\t" + confRepObjectValue.ConfRepObject.ObjectName + " [" + confRepObjectValue.ConfRepObject.ObjectType + "]");
                    }

                    if (!defaultAdministratorIsChangedCounter.IsValueCounted)
                    {
                        // Only the presence of a Disabled property is tested, not its value.
                        if (confRepObjectValue.PropertyValues.Any(p => p.ObjectProperty.ObjectOriginalPropertyName == "Disabled"))
                        {
                            defaultAdministratorIsChangedCounter.CountValueOnce();
                            logger.TraceInformation(defaultAdministratorIsChangedCounter.Name + "\t" + confRepObjectValue.ConfRepObject.ObjectName + " [" + confRepObjectValue.ConfRepObject.ObjectType + "]");
                        }
                    }
                }
            }

            // True only when all three risks have been counted in the current snapshot.
            return notApprovedLocalUsersAndGroupsCounter.IsValueCounted && notApprovedAdministratorsCounter.IsValueCounted
                        && defaultAdministratorIsChangedCounter.IsValueCounted;
        }

        /// <summary>
        /// This method Is called after getting all needed snapshots. It can decide to clean the list of snapshots to save memory.
        /// </summary>
        public void Finish()
        {
        }

        /// <returns></returns>
        public IEnumerable<RiskCounter> GetResult()
        {
            // The list holds the live counter instances, so later Start or snapshot calls change
            // the counters a caller already holds.
            var res = new List<RiskCounter>();
            res.Add(notApprovedLocalUsersAndGroupsCounter);
            res.Add(notApprovedAdministratorsCounter);
            res.Add(defaultAdministratorIsChangedCounter);
            return res;
        }
        #endregion
    }
}
