/*
 * Turns a parsed audit-policy event into a change record with an object path, a change type and
 * detail rows. The constructor runs SetChanges at once, which uses the event id (4719, 4817 or
 * 4912) to choose how to build the path and the details. ConvertToChange later copies that state,
 * plus the domain-qualified user and the event time, into an ScEvent. For 4719 and 4912 the path
 * comes from category and subcategory names looked up by GUID, and the details are audit values
 * mapped through a fixed table. For 4817 the SIDs in the old and new SACL strings are replaced and
 * the strings are parsed into one property change.
 */
using EllaVan.Parsers;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.Properties;
using SCMLib.WMIObjects;
using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.AuditTypes
{
    internal class AuditPolicyAnalyzedEvent : AnalyzedEventBase<AuditPolicyEvent>
    {
        private readonly IIdentityTranslator _identityParser;

        private readonly SddlParser _sddlParser;

        /// <summary>
        /// Starts as the audit-policy root and is extended in SetChanges; ObjectPath returns
        /// whatever it holds after construction.
        /// </summary>
        private string _hierarchicalObjectId = Constants.AUDIT_POLICY_EVENT_ID;

        /// <summary>
        /// Maps raw audit values to display names: the numeric codes 0 to 3 and several text
        /// variants. Lookups are exact and case-sensitive.
        /// </summary>
        private readonly Dictionary<string, string> _auditValues = new Dictionary<string, string>
        {
            { "0", "None" },
            { "1", "Success" },
            { "2", "Failure" },
            { "3", "Success and Failure" },
            { "no auditing", "None" },
            { "success removed", "Success" },
            { "success added", "Success" },
            { "failure removed", "Failure" },
            { "failure added", "Failure" }
        };

        /// <summary>
        /// Maps the 4817 subcategory to a path segment; the default comparer is case-sensitive, so
        /// only these two exact lowercase keys resolve.
        /// </summary>
        private readonly Dictionary<string,string> _registryCategory = new Dictionary<string, string>
        {
            {"system", "Registry"},
            {"security", "Security"}
        };

        public AuditPolicyAnalyzedEvent(AuditPolicyEvent parsedEvent, IIdentityTranslator identityParser, SddlParser sddlParser)
            : base(parsedEvent)
        {
            _identityParser = identityParser;
            _sddlParser = sddlParser;
            // Runs here so that ObjectPath, ChangeTypeValue and the details are complete before
            // ConvertToChange is called.
            SetChanges();
        }

        public override string ObjectPath => _hierarchicalObjectId;

        private void SetChanges()
        {
            ObjectTypeValue = Constants.AUDIT_POLICY_EVENT_OBJECT_TYPE;

            switch (SomeEvent.EventId)
            {
                case 4719:
                    // Appends the category and subcategory names resolved from the event's
                    // subcategory GUID.
                    _hierarchicalObjectId = Funcs.Combine(_hierarchicalObjectId, GetSubcategoryName(SomeEvent.SubCategoryGuid));
                    ChangeTypeValue = ChangeType.MODIFIED;
                    // Only the first entry of Changes is read; each mapped value becomes one
                    // name-only detail.
                    foreach (var auditValue in GetChanges(SomeEvent.Changes[0]))
                    {
                        AddDetails(new PropertyNameChange { Name = auditValue });
                    }

                    break;
                case 4817:
                    // The dictionary lookup is outside the try, so a subcategory missing from
                    // _registryCategory throws out of the constructor rather than reaching the
                    // fallback below.
                    _hierarchicalObjectId = Funcs.Combine(_hierarchicalObjectId,
                        new string[] { SomeEvent.Category, _registryCategory[SomeEvent.SubCategory] });
                    ChangeTypeValue = ChangeType.MODIFIED;

                    PropertyChange change = null;

                    var oldValue = SomeEvent.Changes[0];
                    var newValue = SomeEvent.Changes[1];

                    try
                    {
                        if (_sddlParser != null)
                        {
                            if (SomeEvent.SubCategory.Equals("system", StringComparison.OrdinalIgnoreCase)
                                || SomeEvent.SubCategory.Equals("security", StringComparison.OrdinalIgnoreCase))
                            {
                                // Both strings must have their SID strings replaced; a failure on
                                // either throws, so the catch reports an unparsed change.
                                // Replacement is skipped entirely when no parser was supplied.
                                if (!_sddlParser.TryReplaceSidStrings(oldValue, out oldValue) || !_sddlParser.TryReplaceSidStrings(newValue, out newValue))
                                {
                                    throw new ArgumentException();
                                }
                            }
                        }

                        if (SomeEvent.SubCategory.Equals("system", StringComparison.OrdinalIgnoreCase))
                        {
                            change = WMIParser.ParseRegistryGlobalAuditModified(oldValue, newValue, _identityParser);
                        }
                        else if (SomeEvent.SubCategory.Equals("security", StringComparison.OrdinalIgnoreCase))
                        {
                            change = WMIParser.ParseFileGlobalAuditModified(oldValue, newValue, _identityParser);
                        }
                        else
                        {
                            change = new PropertyMultipleChange
                            {
                                OldValue = SomeEvent.Changes[0],
                                NewValue = SomeEvent.Changes[1]
                            };
                        }
                    }
                    catch (Exception e)
                    {
                        // Logs both raw strings and the exception before falling back.
                        Tracer.TraceFormatInfo("There is an exception [{0}|{1}|{2}]", SomeEvent.Changes[0],
                            SomeEvent.Changes[1], e);
                        //Can't parse SDDL - just report that value has been changed
                        change = new PropertyChange { OldValue = null, NewValue = null };
                    }

                    // Every path that reaches this line has assigned change, either in a branch
                    // above or in the catch.
                    change.Name = "Audit Settings";
                    AddDetails(change);
                    break;
                case 4912:
                    ObjectTypeValue = Constants.AUDIT_OBJECT_TYPE;
                    // The template receives the subcategory path as its first argument and the
                    // translated target account as its second.
                    _hierarchicalObjectId = string.Format(
                        Resources.AuditPolicyTemplate,
                        Funcs.Combine(_hierarchicalObjectId, GetSubcategoryName(SomeEvent.SubCategoryGuid)),
                        SomeEvent.PolicyForAccount);
                    ChangeTypeValue = ChangeType.MODIFIED;
                    foreach (var auditValue in GetChanges(SomeEvent.Changes[0]))
                    {
                        AddDetails(new PropertyNameChange { Name = auditValue });
                    }
                    break;
            }
        }

        internal ScEvent ConvertToChange()
        {
            var change = new ScEvent();

            // Who is the domain and user joined by a backslash; both who and when are marked
            // absolute because they come directly from the event.
            var rside = new SubjectData(SomeEvent.Domain + "\\" + SomeEvent.User, SomeEvent.Time)
            {
                WhoAccuracy = PropertyAccuracy.ABSOLUTE,
                WhenAccuracy = PropertyAccuracy.ABSOLUTE
            };

            change.WhoData.Add(rside);

            change.ObjectPath = ObjectPath;

            foreach (var detail in DetailsList)
            {
                change.Details.Add(detail);
            }

            change.ChangeType = ChangeTypeValue;
            change.ObjectType = ObjectTypeValue;

            return change;
        }

        /// <summary>
        /// Prepare data - split what and replace via audittype
        /// </summary>
        private string[] GetChanges(string changes)
        {
            // Strips spaces and the value separator, then splits on commas; for example "1, 2"
            // becomes "1,2", then ["1","2"], which maps to ["Success","Failure"].
            var changeArray = changes.Replace(" ", string.Empty).Replace(Constants.EVENT_VALUE_SEPARATOR, string.Empty).Split(new[] { ',' });
            var newArray = new string[changeArray.Length];

            // The result has the same length as the split input; entries with no match in
            // _auditValues stay null.
            for (var i = 0; i < newArray.Length; i++)
            {
                if (_auditValues.TryGetValue(changeArray[i], out var value))
                {
                    newArray[i] = value;
                }
            }

            return newArray;
        }

        /// <summary>
        /// Resolves the GUID to its parent category through the audit policy list, then joins the
        /// category name and the subcategory name with Funcs.Combine.
        /// </summary>
        private string GetSubcategoryName(Guid subcat)
        {
            var cat = LocalPolicyEditor.AuditPolicyList.GetCategoryBySubcategory(subcat);
            var catName = LocalPolicyEditor.AuditPolicyList.GetCategoryNameByCategory(cat);
            return Funcs.Combine(catName, LocalPolicyEditor.AuditPolicyList.GetSubcategoryNameBySubcategory(subcat));
        }

        /// <summary>
        /// Left empty because all analysis happens in SetChanges, called from the constructor.
        /// </summary>
        protected override void AnalyzeEvent(){ }
    }
}
