using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace FSCRLib.Omits
{
    /// <summary>
    /// Represents a record of the omit token groups file.
    /// Stores the managed object expression and the group SID to omit.
    /// </summary>
    public class OmitTokenGroupsEntry
    {
        private string _line;
        private string _managedObjectRegExp;
        private SecurityIdentifier _sidForOmitTokenGroup;
        private OmitParser parser = new OmitParser();

        ///<summary>
        /// Constructor. Doesn't Initialize.
        ///<see cref="Init"/>
        ///</summary>
        public OmitTokenGroupsEntry()
        {
        }


        /// <summary>
        /// String representation of omit record
        /// </summary>
        public string Line
        {
            get { return _line; }
        }

        /// <summary>
        /// Regexp representing managed objects to which report rules apply
        /// </summary>
        public string ManagedObjectRegExp
        {
            get { return (_managedObjectRegExp); }
            set { _managedObjectRegExp = value; }
        }

        /// <summary>
        /// Security identifier
        /// </summary>
        public SecurityIdentifier Sid
        {
            get { return (_sidForOmitTokenGroup); }
            set { _sidForOmitTokenGroup = value; }
        }

        /// <summary>
        /// Initializes instance of reportEntry
        /// </summary>
        /// <param name="line"> string of single valid file report file line</param>
        public void Init(string line)
        {
            _line = line;

            // Column 0 accepts wildcards and column 1 is literal, so the SID text reaches the
            // SecurityIdentifier constructor unchanged.
            IList<string> tokens = parser.ParseInput(line, new ReportColumnsBehavior());
            // Two tokens are required; any extra columns are ignored.
            if (tokens.Count < 2)
                throw new ArgumentException("Invalid tokens' count in" + line);

            _managedObjectRegExp = tokens[0];      // Managed Object Reg Exp parse
            // A malformed SID string throws here, and the whole line is rejected by the caller.
            _sidForOmitTokenGroup = new SecurityIdentifier(tokens[1]);     // SID parse
        }
        #region IColumnBehavior
        /// <summary>
        /// Class determining if a certain columns of the omit file support wildcards and empty strings
        /// </summary>
        private sealed class ReportColumnsBehavior : IColumnBehavior
        {
            #region IColumnBehavior Members

            /// <summary>
            /// Only the managed-object column may contain wildcards.
            /// </summary>
            public bool SupportWildcards(int index)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (index == 0)
                    return true;
                return false;
            }

            public bool ParseEmptyString(int index)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                return true;
            }
            #endregion
        }
        #endregion
    }
}
