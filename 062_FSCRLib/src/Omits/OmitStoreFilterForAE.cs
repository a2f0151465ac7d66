using FSCRLib.EventAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util.Filters;
using System.Collections.Generic;

namespace FSCRLib.Omits
{

    /// <summary>
    /// Applies the same omit entries to analyzed events. For these events only the account, managed
    /// object, object type and path columns can drop an event, and nothing is trimmed.
    /// </summary>
    internal class OmitStoreFilterForAE : AlteringFilter<AnalyzedEvent>
    {
        private OmitStoreFilterForAECore _omitsCore;

        /// <summary>
        /// </summary>
        /// <param name="moName">Name of managed object mage stores</param>
        /// <param name="filters">Omit list matching that managed object</param>
        public OmitStoreFilterForAE(string moName, ICollection<OmitReportEntry> filters)
        {
            this._omitsCore = new OmitStoreFilterForAECore(filters, moName);
        }

        /// <summary>
        /// Creates specific omiting predicate
        /// </summary>
        /// <returns>New predicate instance</returns>
        protected override AlteringFilter<AnalyzedEvent>.IFilterCore CreateFilterCore()
        {
            return _omitsCore;
        }

        /// <summary>
        /// Implements filtering behavior specific for OmitStoreFilterForAE
        /// </summary>
        sealed class OmitStoreFilterForAECore : AlteringFilter<AnalyzedEvent>.IFilterCore
        {
            string _moName;
            ICollection<OmitReportEntry> _entryList;

            /// <summary>
            /// Default ctor
            /// </summary>
            /// <param name="entry">Filter list of omits applied to mo</param>
            /// <param name="moName">Managed Object which omits apply to</param>
            public OmitStoreFilterForAECore(ICollection<OmitReportEntry> entry, string moName)
            {
                _moName = moName;
                _entryList = entry;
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
            public bool Mangle(ref AnalyzedEvent fse)
            {
                foreach (OmitReportEntry oFilter in _entryList)
                {
                    // Stops at the first rule that drops the event; otherwise the event is kept.
                    if (!oFilter.Mangle(ref fse, _moName))
                        return false;
                }
                return true;
            }
        }
    }
}
