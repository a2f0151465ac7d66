using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Principal;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;

namespace FSCRLib.Omits
{
    /// <summary>
    /// Holds group SID rules from the token groups file, each one limited to the managed objects
    /// its expression matches.
    /// </summary>
    public class OmitTokeGroupsList
    {
        public const string OmitTokenGroupsListName = "omittokengroups.txt";

        private List<OmitTokenGroupsEntry> _omitTokenGroups = new List<OmitTokenGroupsEntry>();

        public OmitTokeGroupsList(ICollection<OmitTokenGroupsEntry> filters)
        {
            // Copies the given entries, so later changes to the source collection do not reach
            // this list.
            _omitTokenGroups = new List<OmitTokenGroupsEntry>(filters);
        }

        /// <summary>
        /// Gets list of regular sids that belong to omittoken groups
        /// </summary>
        public ICollection<SecurityIdentifier> GetSidList(string moName)
        {
            OmitTokenGroupsEntry entry;
            List<SecurityIdentifier> ret = new List<SecurityIdentifier>();
            foreach (OmitTokenGroupsEntry tokenGroupsEntry in _omitTokenGroups)
            {
                entry = tokenGroupsEntry;
                // The pattern is compiled on every call through the static Regex cache. An empty
                // pattern matches every managed object.
                if (!Regex.IsMatch(moName, entry.ManagedObjectRegExp, RegexOptions.IgnoreCase))
                    continue;
                // Duplicate SIDs stay in the result when several lines name them.
                ret.Add(entry.Sid);
            }

            return ret;
        }

        #region Static helpers

        /// <summary>
        /// Builds list of OmitTokenGroupsEntry objects using specified list of <see cref="string"/>.
        ///</summary>
        /// <param name="lines"><see cref="ICollection&lt;string&gt;">Collection of File lines to parse</see>.</param>
        /// <param name="errListener"> Error listener that listens for ParseExceptions</param>
        /// <returns> List of successfully parsed file lines</returns>
        public static ICollection<OmitTokenGroupsEntry> ReadLines(ICollection<String> lines,
                                                                 IExceptionListener errListener)
        {
            List<OmitTokenGroupsEntry> result = new List<OmitTokenGroupsEntry>();
            string currentLine="";
            // Lines that fail to parse are reported to the listener and left out; the others are
            // still returned.
            foreach (String str in lines)
            {
                currentLine = str;
                try
                {
                    OmitTokenGroupsEntry record = new OmitTokenGroupsEntry();
                    record.Init(currentLine);
                    result.Add(record);
                }
                catch (Exception ex)
                {
                    errListener.OnError(new OmitLineException(currentLine, ex));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a list of OmitTokenGroupsEntry objects using a file with the specified name.
        /// </summary>
        /// <param name="omitFileName"> Omit <see cref="string"/> that represents file name from which read to.</param>
        /// <param name="errListener"> IErrorListener to which errors are reported.</param>
        /// <returns> Collection of successfully parsed omit file lines.</returns>
        public static ICollection<OmitTokenGroupsEntry> ReadFile(string omitFileName, IErrorListener errListener)
        {
            return ReadLines(OmitReader.ReadOmitFile(omitFileName),
                             new ParseExceptionListener(omitFileName, errListener));
        }
        #endregion

    }
}
