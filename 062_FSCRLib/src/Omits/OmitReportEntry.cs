using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.EventAnalysis;

namespace FSCRLib.Omits
{
    /// <summary>
    /// Represents one record of omit file concerning Who report generation rules
    /// </summary>
    public class OmitReportEntry
    {
        string line;
        Regex moRegex;
        bool operationFilterUsed;
        int operationToDelete;
        Regex whoRegex;
        Regex objTypeRegex;
        Regex objPathRegex;
        Regex propertyRegex;
        bool propertyFilterUsed;

        /// <summary>
        /// Operation name to change type integer representation mapping
        /// </summary>
        static readonly Dictionary<string, int> nStringToActionMap = new Dictionary<string, int>
                                                                          {
                                                                              {"create", 1},
                                                                              {"modify", 4},
                                                                              {"rename", 2},
                                                                              {"move", 5},
                                                                              {"mdfydacl", 3},
                                                                              {"mdfysacl", 6},
                                                                              {"delete", 7},
                                                                              {"stric", 8},
                                                                              {"stpic", 9},
                                                                              {"stwsacc", 12},
                                                                              {"undosacl", 10},
                                                                              {"chownacl", 13}
                                                                          };

        private readonly OmitParser parser = new OmitParser();

        ///<summary>
        ///</summary>
        public string Line
        {
            get { return line; }
        }

        /// <summary>
        /// Initializes instance of reportEntry
        /// </summary>
        /// <param name="line"> string of single valid file report file line</param>
        public void Init(string line)
        {
            this.line = line;
            // Columns are fixed by position: 0 managed object, 1 operation, 2 account, 3 object
            // type, 4 object path, 5 property; tokens beyond the sixth are ignored.
            IList<string> tokens = parser.ParseInput(line, new ReportColumnsBehavior());
            // Fewer than six tokens makes the line invalid; the caller reports the exception and
            // skips the line.
            if (tokens.Count < 6)
                throw new ArgumentException("Invalid tokens' count in" + line);
            // An empty managed-object expression compiles to a pattern that matches every name.
            moRegex = new Regex(tokens[0], RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (!string.IsNullOrEmpty(tokens[1]))
            {
                operationFilterUsed = true;
                // The operation name must be one of the lowercase keys above; any other word
                // throws KeyNotFoundException, so the whole line is rejected.
                operationToDelete = nStringToActionMap[tokens[1]];
            }
            else
            {
                operationFilterUsed = false;
            }
            whoRegex = new Regex(tokens[2], RegexOptions.IgnoreCase | RegexOptions.Compiled);
            //Object Type Reg Exp parse
            //if expression  == "" it will always match
            objTypeRegex = new Regex(tokens[3], RegexOptions.IgnoreCase | RegexOptions.Compiled);
            //Object Path Reg Exp parse
            objPathRegex = new Regex(tokens[4], RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // An empty property column turns property trimming off rather than matching every
            // property, so the two cases are kept apart by this flag.
            propertyFilterUsed = !string.IsNullOrEmpty(tokens[5]);
            if (propertyFilterUsed)
                propertyRegex = new Regex(tokens[5], RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// According to Summary report rules name mangels Who statistics of event certain report entries instance defines.
        /// Whostatistics erased from event containing whose name matching "Who" filter of  certain omit file line, and .
        /// all Event's Details erased from event containing FsDetails matching filter
        /// </summary>
        /// <param name="fse"> Event should be changed under Summary reports rules</param>
        /// <param name="moName">String containing Managed Object name </param>
        /// <returns>true if event stays valid, and is changed and/or Whostat/Event Details mangled
        /// false if whole event should be omitted</returns>
        public bool Mangle(ref FsEvent fse, string moName)
        {
            // Rules for other managed objects leave the event untouched.
            if (!moRegex.IsMatch(moName))
                return true;
            // && binds tighter than ||, so the operation check applies only when an operation
            // column was given; a null object type or path also means the rule does not apply.
            if (operationFilterUsed && ((int) fse.ChangeType != operationToDelete) ||
                fse.ObjectType == null || !objTypeRegex.IsMatch(fse.ObjectType) ||
                fse.ObjectPath == null || !objPathRegex.IsMatch(fse.ObjectPath))
                return true;
            List<WhoData> newWhos = new List<WhoData>();
            foreach (WhoData datum in fse.WhoData)
            {
                // Accounts matching the account expression are dropped; an empty account
                // expression drops them all.
                if (whoRegex.IsMatch(datum.Who))
                    continue;
                newWhos.Add(datum);
            }

            var newDetails = new List<FsDetail>();
            foreach (FsDetail datum in fse.Details)
            {
                // Details without a property name are always kept.
                if (datum.PropName != null && propertyFilterUsed && propertyRegex.IsMatch(datum.PropName))
                    continue;
                newDetails.Add(datum);
            }

            // With no property column the details count as fully omitted. For example, two of
            // three details matching leaves detailsOmitted false, while three of three makes it
            // true.
            bool detailsOmitted = !propertyFilterUsed || newDetails.Count == 0 && fse.Details.Count != 0;

            // Omit whole event if all what remains is omitted
            if (newWhos.Count == 0 && detailsOmitted)
                return false;

            // Details are trimmed only when every account was removed; if some accounts remain,
            // the details stay unchanged.
            if (newWhos.Count == 0)
            {
                // The list is rewritten in place because the caller and later rules see the same
                // event.
                if (newDetails.Count < fse.Details.Count)
                {
                    fse.Details.Clear();
                    foreach (FsDetail detail in newDetails)
                    {
                        fse.Details.Add(detail);
                    }
                }
            }
            else if (detailsOmitted && newWhos.Count < fse.WhoData.Count)
            {
                fse.WhoData.Clear();
                foreach (WhoData whoDatum in newWhos)
                {
                    fse.WhoData.Add(whoDatum);
                }
            }
            return true;
        }

        #region IFilter<AnalyzedEvent> Members

        /// <summary>
        /// This function is analog of Mangle for event of NAS collector analysis
        /// In this case we can only omit events by filter line containing the only Who and
        /// ManagedObject filters
        /// </summary>
        /// <param name="evt"> AnalyzedEvent to check if filtered out </param>
        /// <param name="moName"> Managed object name as defined in current internel AE implemetation </param>
        /// <returns> false if event should be omitted, true otherwise </returns>
        internal bool Mangle(ref AnalyzedEvent evt, string moName)
        {
            // Analyzed events carry no change type, so any rule that names an operation is skipped
            // for them.
            if (!moRegex.IsMatch(moName) || operationFilterUsed)
                return true;
            // Rules with a property column never drop analyzed events. The account is matched as
            // "Domain\User", so an expression such as ".*\\admin" matches the user "admin" in any
            // domain.
            if (!propertyFilterUsed && (evt.ObjectType != null && objTypeRegex.IsMatch(evt.ObjectType)) &&
                whoRegex.IsMatch(evt.ExtEvent.Domain + "\\" + evt.ExtEvent.User) && evt.ExtEvent.ObjectName != null)
                return !objPathRegex.IsMatch(evt.ExtEvent.ObjectName);
            return true;
        }

        #endregion

        #region IColumnBehavior
        /// <summary>
        /// Column 1 (operation) takes no wildcards, and column 5 (property) keeps an empty string
        /// as empty instead of parsing it.
        /// </summary>
        private sealed class ReportColumnsBehavior : IColumnBehavior
        {
            #region IColumnBehavior Members

            public bool SupportWildcards(int index)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (index == 1)
                    return false;
                return true;
            }

            public bool ParseEmptyString(int index)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (index == 5)
                    return false;
                return true;
            }

            #endregion
        }
        #endregion
    }
}
