using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.EventAnalysis;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.Omits
{

    /// <summary>
    /// List of rules how who reports should be generated.
    /// Near one of the rules should be applied to the event.
    /// So:
    /// 	Rules are applied to events step by step
    /// 	If event matched rule, it constantly undergoes transformation by all 
    /// 	next applicable rules untill reach last rule
    /// </summary>
    /// <remarks>
    /// If several filters match managed object name, and at least one of them orders
    /// omit event, whole event is deleted
    /// </remarks>
    public class OmitReportList : AlteringFilter<FsEvent>
    {
        /// <summary>
        /// Who report list file name
        /// </summary>
        public const string OmitStoreListName = "omitstorelist.txt";

        /// <summary>
        /// Report omit list file name
        /// </summary>
        public const string OmitReportListName = "omitreportlist.txt";

        /// <summary>
        /// Stores omit files info
        /// </summary>
        private readonly OmitReportListCore _omitsCore;

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="moName">Name of managed object mage stores</param>
        /// <param name="filters">Omit list matching that managed object</param>
        public OmitReportList(string moName, ICollection<OmitReportEntry> filters)
        {
            // The entry collection is stored as given, so later changes to the caller's collection
            // reach the filter.
            this._omitsCore = new OmitReportListCore(filters, moName);
        }

        ///<summary> Returns list of omit parameters, belonging to <see cref="MoName">certain</see> managed object </summary>
        public ICollection<OmitReportEntry> EntryList
        {
            get { return _omitsCore.EntryList; }
        }

        /// <summary> Managed object name omits are read from current instance</summary>
        public string MoName
        {
            get { return _omitsCore.MoName; }
        }

        /// <summary>
        /// Creates specific omiting predicate
        /// </summary>
        /// <returns>New predicate instance</returns>
        protected override IFilterCore CreateFilterCore()
        {
            // The same core instance is returned on every call rather than a new one.
            return _omitsCore;
        }

        /// <summary> Calls contained listener behavior method</summary>
        /// <param name="evt"> FsEvent to mangle recieved from storage</param>
        /// <returns>true if event should be stored false otherwise</returns>
        public bool Mangle(ref FsEvent evt)
        {
            // Rules run in file order, each seeing the event as changed by the ones before it.
            return (_omitsCore.Mangle(ref evt));
        }

        #region Static helpers
        /// <summary>
        /// Builds list of OmitReportEntry objects using specified list of <see cref="string"/>.
        ///</summary>
        /// <param name="lines"><see cref="ICollection&lt;String&gt;">Collection of File lines to parse</see>.</param>
        /// <param name="errListener"> Error listener that listens for ParseExceptions</param>
        /// <returns> List of successfully parsed file lines</returns>
        public static ICollection<OmitReportEntry> ReadLines(ICollection<String> lines,
                                                              IExceptionListener errListener)
        {
            List<OmitReportEntry> result = new List<OmitReportEntry>();
            string currentLine="";
            // A bad line does not stop the read; it is reported and left out of the result.
            foreach (String str in lines)
            {
                currentLine = str;
                try
                {
                    OmitReportEntry record = new OmitReportEntry();
                    record.Init(currentLine);
                    result.Add(record);
                }
                catch (Exception ex)
                {
                    // The listener is called once per rejected line, with the raw text attached.
                    errListener.OnError(new OmitLineException(currentLine, ex));
                }
            }

            return result;
        }
        
        /// <summary>
        /// Builds a list of OmitReportEntry objects using a file with the specified name,
        /// containing "Who" reports records how different reports should look like.
        /// </summary>
        /// <param name="omitFileName"> Omit <see cref="string"/> that represents file name from which read to.</param>
        /// <param name="errListener"> IErrorListener to which errors are reported.</param>
        /// <returns> Collection of successfully parsed omit file lines.</returns>
        public static ICollection<OmitReportEntry> ReadFile(string omitFileName, IErrorListener errListener)
        {
            // Read errors are reported as warnings named after this file.
            return ReadLines(OmitReader.ReadOmitFile(omitFileName),
                             new ParseExceptionListener(omitFileName, errListener));
        }
        
        /// <summary>
        /// Implements filtering behavior specific for OmitReportFilter
        /// </summary>
        sealed class OmitReportListCore : AlteringFilter<FsEvent>.IFilterCore
        {
            string _moName;
            ICollection<OmitReportEntry> _entryList;

            /// <summary>
            /// Default ctor
            /// </summary>
            /// <param name="entry">Filter list of omits applied to mo</param>
            /// <param name="moName">Managed Object which omits apply to</param>
            public OmitReportListCore(ICollection<OmitReportEntry> entry, string moName)
            {
                _moName = moName;
                _entryList = entry;
            }

            /// <summary>
            /// Managed object name omits are read from current instance
            /// </summary>
            public string MoName
            {
                get { return _moName; }
            }

            /// <summary> 
            /// Returns list of omit parameters, belonging to managed object 
            /// </summary>
            public ICollection<OmitReportEntry> EntryList
            {
                // A copy is returned so callers cannot change the list being filtered.
                get { return new List<OmitReportEntry>(_entryList); }
            }

            /// <summary>
            /// Applies all proper rulles to event. The idea to collect reports
            /// like they would have before they have been modified by filter
            /// </summary>
            /// <param name="fse"> Fs event to which we apply rules</param>
            /// <returns> 
            /// true if proper event should be applied
            /// false if it should be deleted
            /// </returns>
            public bool Mangle(ref FsEvent fse)
            {
                foreach (OmitReportEntry  oFilter in _entryList)
                {
                    // The first rule that drops the event ends the loop, so any remaining rules
                    // never see it.
                    if (!oFilter.Mangle(ref fse, _moName))
                        return false;
                }
                return true;
            }
        }
        #endregion

    }
}
