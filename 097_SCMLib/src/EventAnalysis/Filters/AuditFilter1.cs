using System;
using System.Collections.Generic;
using SCMLib.DataCollecting;
using SCMLib.EventAnalysis.Rules;
using SCMLib.EventAnalysis.Streams;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;
using System.Text.RegularExpressions;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// First Audit filter altering Audit field of ExtChange.
    /// </summary>
    public class AuditFilter1 : AlteringFilter<ExtChange>
    {

        private AuditSet set;

        private SCMLib.TaskInfo.Version3.AuditType validCategories;
        private ICollection<string/* normalized - no trailing backslash */> customRegKeys;
        private WMIDump dump;

        /// <summary>
        /// Initializes a new instance of AuditFilter1.
        /// </summary>
        /// <param name="dmp">WMI Dump to verify the changes against.  Used by some rules in RuleSet.</param>
        /// <param name="set">Set of rules to use for verification of the changes.</param>
        /// <param name="validCategories">Categories to audit changes for.  Other categories will be ignored as if they are already audited.</param>
        /// <param name="validCustomRegKeys">Registry keys to audit general registry changes for.</param>
        public AuditFilter1(WMIDump dmp, AuditSet set, SCMLib.TaskInfo.Version3.AuditType validCategories, ICollection<string> validCustomRegKeys)
        {
            this.dump = dmp;
            this.set = set;
            this.validCategories = validCategories;
            this.customRegKeys = validCustomRegKeys;
            // remove all categories not being audited
            foreach (AuditSet.Category cat in new List<AuditSet.Category>(set.Categories))
            {
                if ((validCategories & cat.flags) == 0)
                {
                    set.Categories.Remove(cat);
                }
            }
            
        }

        protected override void Flush()
        {
        }

        protected override void Reset()
        {
        }

        protected override bool Mangle(ref ExtChange t)
        {
            return Mangle(ref t, null);
        }
        /// <summary>
        /// Used by AuditFilter2.
        /// Free argument, when specified, specifies that the wmidump has been preloaded.
        /// Otherwise, dump is loaded on run.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="dmpo">Free argument.  When specified, if it is WMIObject for which the change is being considered, the property masks are checked.  You can specify it to reduce dump lookup time.</param>
        /// <returns></returns>
        internal bool Mangle(ref ExtChange e, WMIObject dmpo)
        {
            // A change already holding any of the audited categories is accepted as it stands,
            // without checking the rules.
            if ((e.Audit & validCategories) != 0)
            {
                return true; // nothing to check: skip the change.
            }


            // loop through rules and 
            // determine if they matched

            // hack to remove the index from the object path
            string objectNameString = e.Change.ObjectPath;
            // Only the text before the first dot is kept; for example "key12.Name" becomes
            // "key12". Split always returns at least one element, so split[0] exists.
            string[] split = e.Change.ObjectPath.Split('.');
            if (split.Length > 0)
                objectNameString = split[0];

            // The dump object supplied by the caller is reused; otherwise it is looked up at most
            // once, on first need, and then shared by every mask below.
            WMIObject dmpObj = dmpo;
            foreach (AuditSet.Category cat in set.Categories)
            {
                foreach (ObjectMask objmask in cat.masks)
                {
                    // if the object matches.
                    ObjectRegexMask regexMask = objmask as ObjectRegexMask;
                    if (regexMask != null)
                    {
                        if (!Regex.IsMatch(objectNameString, regexMask.objectName, RegexOptions.IgnoreCase))
                        {
                            continue;
                        }

                        // lazy evaluate objects because we do not want to evaluate them
                        // if we don't "need" to, which only happens when the rule
                        // mask requires property values to be checked
                        if (regexMask.propertyList.Count == 0)
                        {
                            // if there aren't any properties to check, then we count it as passing
                            e.Audit = (TaskInfo.Version3.AuditType)(e.Audit | cat.flags);
                        }
                        else
                        {
                            // lazy evaluate
                            if (dmpObj == null)
                            {
                                dmpObj = dump.FindObject(Funcs.EscapeString(e.Change.ObjectPath, false));
                            }
                        }

                        // When the mask lists no properties this loop does nothing, so the
                        // category flag is added a second time below, which is harmless because it
                        // is an OR.
                        bool validProp = true;
                        foreach (ObjectRegexMask.PropertyEntry entry in regexMask.propertyList)
                        {
                            string validValue = entry.propValue;
                            // dmpObj is non-null here only if the lookup succeeded; the code does
                            // not check for a failed lookup or a missing property.
                            string actualValue = dmpObj.FindPropertyNoCase(entry.propName).GetStrValue();

                            if (!Regex.IsMatch(Funcs.UnescapeString(actualValue),validValue,RegexOptions.IgnoreCase))
                            {
                                validProp = false;
                                // comparison is false.
                                break;
                            }
                        }

                        if (!validProp)
                        {
                            continue;
                        }

                        // comparison is true
                        e.Audit = (SCMLib.TaskInfo.Version3.AuditType)(e.Audit | cat.flags);
                        continue;
                    }
                    RegistryPathMask regMask = objmask as RegistryPathMask;
                    // Registry masks are applied only to objects whose path root is "key" followed
                    // by digits, for example "key7"; other objects never match them.
                    if (regMask != null && Regex.IsMatch(objectNameString, @"^key\d+$", RegexOptions.IgnoreCase))
                    {
                        // lazy evaluate dmp
                        if (dmpObj == null)
                        {
                            dmpObj = dump.FindObject(Funcs.EscapeString(e.Change.ObjectPath, false));
                        }
                        WMIObjectProperty prop = dmpObj.FindPropertyNoCase("Na" + "me");

                        // A recursive mask accepts the key itself and any key under it; a
                        // non-recursive mask requires the same path.
                        if (regMask.Recursive)
                        {
                            // check if nested
                            if (SCMLib.DataCollecting.RegKeyHelper.CheckDereferencedPathNesting(regMask.KeyPath, Funcs.UnescapeString(prop.GetStrValue()), false))
                            {
                                e.Audit = (SCMLib.TaskInfo.Version3.AuditType)(e.Audit | cat.flags);
                            }
                        }
                        else
                        {
                            // check if equal
                            if (SCMLib.DataCollecting.RegKeyHelper.CheckDereferencedPathEquality(regMask.KeyPath, Funcs.UnescapeString(prop.GetStrValue())))
                            {
                                e.Audit = (SCMLib.TaskInfo.Version3.AuditType)(e.Audit | cat.flags);
                            }
                        }
                    }
                }
            }

            // let's see of general registry change...
            if ((e.Audit & SCMLib.TaskInfo.Version3.ReportFlags.RegistryGeneral) != 0)
            {
                // triple lazy dump evaluation
                if (dmpObj == null)
                {
                    dmpObj = dump.FindObject(Funcs.EscapeString(e.Change.ObjectPath, false));
                }
                WMIObjectProperty prop = dmpObj.FindPropertyNoCase("Na" + "me");

                // see if key is nested in valid keys.
                string keyName = Funcs.UnescapeString(prop.GetStrValue());
                bool found = false;
                foreach (string validCustomRegKey in customRegKeys)
                {
                    if (SCMLib.DataCollecting.RegKeyHelper.CheckDereferencedPathNesting(validCustomRegKey, keyName, false))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    e.Audit &= ~SCMLib.TaskInfo.Version3.ReportFlags.RegistryGeneral;
                }
            }

            // A change is kept only if some audit flag remains after the rules and the registry
            // check.
            return (e.Audit != 0);
        }
    }
}
