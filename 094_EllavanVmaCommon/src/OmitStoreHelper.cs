using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaLio;
using PrivaLio.DataBase.CRVM;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Helps to decide whether an operation on the server should be omitted in collection process.
    /// </summary>
    public class OmitStoreHelper : OmitHelper<OmitStoreHelper.OmitRecord, CRVMChangeElem>
    {
        /// <summary>
        /// Check if data-collection should be skipped for specific object/data.<br/>
        /// Carefully checks against matching samples in the list of ignores, and returns <b>true</b> if the data
        /// should not be collected.<br/>
        /// </summary>
        /// <param name="monitoringPlan">MP name to check</param>
        /// <param name="server">Server path to check</param>
        /// <param name="change">Change to check against change filters. May not be <b>null</b>.<br/>
        /// Notation <c>"Type = Group"</c> uses Change.strObjectType<br/>
        /// Notation <c>"Name = SomeUser"</c> uses Change.strObjectPath<br/>
        /// To use notations like "Change = PropertyA" new parameter is needed or finally it will be two different methods.</param>
        /// <returns><b>true</b> if requested data should be skipped, <br/> <b>false</b> otherwise</returns>
        public static bool IsActivityRecordOmitted(string monitoringPlan, string server, CRVMChangeElem change)
        {
            return IsOmitted(StoreRecordChecker, monitoringPlan, server, change);
        }

        /// <summary>
        /// Check if data-collection should be skipped for specific object/data.<br/>
        /// Carefully checks against matching samples in the list of ignores, and returns <b>true</b> if the data
        /// should not be collected.<br/>
        /// </summary>
        /// <param name="monitoringPlan">MP name to check</param>
        /// <param name="server">Server path to check</param>
        /// <param name="change">Change to check against change filters. May not be <b>null</b>.<br/>
        /// Notation <c>"Type = Group"</c> uses Change.strObjectType<br/>
        /// Notation <c>"Name = SomeUser"</c> uses Change.strObjectPath<br/>
        /// To use notations like "Change = PropertyA" new parameter is needed or finally it will be two different methods.</param>
        /// <returns><b>true</b> if requested data should be skipped, <br/> <b>false</b> otherwise</returns>
        public static bool IsActivityRecordOmitted(string monitoringPlan, string server, CRVMChangeElem change, out int recordIndex, out bool isConfigOmit)
        {
            return IsOmitted(StoreRecordChecker, monitoringPlan, server, change, out recordIndex, out isConfigOmit);
        }

        static readonly OmitChecker StoreRecordChecker = (monitoringPlan, server, change, records) =>
        {
            for (int index = 0; index < records.Count; index++)
            {
                OmitRecord record = records[index];
                try
                {
                    // The plan and server patterns are checked first. The type and path patterns
                    // are checked only after both match.
                    if (Regex.IsMatch(monitoringPlan, record.monitoringPlan, RegexOptions.IgnoreCase) && Regex.IsMatch(server, record.where, RegexOptions.IgnoreCase))
                    {
                        if (Regex.IsMatch(change.strObjectType, record.type, RegexOptions.IgnoreCase) && Regex.IsMatch(change.strObjectPath, record.what, RegexOptions.IgnoreCase))
                        {
                            // "&&" binds tighter than "||", so the test reads as "no changer and
                            // the pattern matches empty" or "a changer exists and the first key
                            // matches". Only the first key that is a string is tested.
                            if (change.hWhoChanged.Count == 0 && Regex.IsMatch(string.Empty, record.who, RegexOptions.IgnoreCase) || change.hWhoChanged.Count > 0 && Regex.IsMatch(change.hWhoChanged.Keys.OfType<string>().First().ToString(), record.who, RegexOptions.IgnoreCase))
                            {
                                //for "modified groups" - we need to match DN and SAM at a time, we omit distinct properties here, and Distinct properties separately in code further
                                if (change.hWhoChanged.Count > 1)
                                    break;

                                // With no details, the record matches only if its property-name
                                // pattern accepts "Description".
                                bool omitted = change.arrDetails.Count > 0 || Regex.IsMatch("Description", record.propertyName, RegexOptions.IgnoreCase);
                                
                                foreach (CRVMChangeDetails cd in change.arrDetails)
                                {
                                    string name = cd.strPropName;
                                    // The new value is preferred. If it is empty, the old value is
                                    // used, and if both are empty the value is "". The chosen
                                    // value is unescaped before matching.
                                    string value = string.IsNullOrEmpty(cd.strNewVal) ? (string.IsNullOrEmpty(cd.strOldVal) ? string.Empty : AD_Utils.UnescapeString(cd.strOldVal)) : AD_Utils.UnescapeString(cd.strNewVal);

                                    if (Regex.IsMatch(name, record.propertyName, RegexOptions.IgnoreCase))
                                    {
                                        if (Regex.IsMatch(value, record.propertyValue, RegexOptions.IgnoreCase))
                                        {
                                            omitted = true;
                                            break;
                                        }
                                    }
                                    // This is reached only when a detail does not match, so the
                                    // result reflects the last detail checked. One matching detail
                                    // is enough, because the loop breaks on the first match.
                                    omitted = false;
                                }

                                if (omitted)
                                {
                                    return index;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    Trace.TraceWarning("Bad regular expression rule in ignores list");
                    // Formatting the warning can itself throw, and the inner try keeps that from
                    // escaping the checker.
                    try
                    {
                        Trace.TraceWarning(string.Format(Strings.GetString("warning_BadRegexRule"), change.ctChangeType, change.strObjectPath, index));
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            return -1;
        };

        /// <summary>
        /// The field order here must follow the filler below: plan, who, server, type, path,
        /// property name, property value.
        /// </summary>
        public static (string, bool) AddRecord(string mo, string who, string where, string type, string what, string propertyName, string propertyValue, bool isOmit)
        {
            bool ok = false;

            string recText = $"{mo ?? Strings.GetString("String_Any")}," +
                $"{who ?? Strings.GetString("String_Any")}," +
                $"{where ?? Strings.GetString("String_Any")}," +
                $"{type ?? Strings.GetString("String_Any")}," +
                $"{what ?? Strings.GetString("String_Any")}," +
                $"{propertyName ?? Strings.GetString("String_Any")}," +
                $"{propertyValue ?? Strings.GetString("String_Any")}";

            ok = ParseLine(recText, true, isOmit);

            return (recText, ok);
        }

        public static bool ParseLine(string line, bool isFromConfig = false, bool isOmit = true)
        {
            OmitRecordFiller aux = (OmitRecord record, int index, string value) =>
            {
                switch (index)
                {
                    case 0: record.monitoringPlan = value; break;
                    // Field 1 (who) is the only field allowed to be empty. That lets a rule target
                    // changes that have no changer recorded, since "^$" matches only the empty
                    // string.
                    case 1: record.who  = value; break;
                    case 2: record.where     = value; break;
                    case 3: record.type      = value; break;
                    case 4: record.what      = value; break;
                    case 5: record.propertyName  = value; break;
                    case 6: record.propertyValue = value; break;
                }
            };
            return ParseLine(aux, line, isFromConfig, isOmit);
        }

        /// <summary>
        /// Describes record - set of rules to exclude data from collection.
        /// </summary>
        public class OmitRecord
        {
            internal string monitoringPlan = string.Empty;
            internal string who = string.Empty;
            internal string where = string.Empty;
            internal string type = string.Empty;
            internal string what = string.Empty;
            internal string propertyName = string.Empty;
            internal string propertyValue = string.Empty;
        }
    }
}
