/*
 * Decides which file-system events pass a report, based on the ReportOptions flags given at
 * construction. Each event goes to the static change check or the static access check according to
 * IsAccess. That check then picks one flag by whether the event succeeded.
 */
using System;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.TaskInfo;

namespace FSCRLib.EventAnalysis.Filters
{
    /// <summary>
    /// Filters by report options
    /// </summary>
    public class ReportOptionsFilter : SimpleFilter<FsEvent>
    {
        private class FilterCoreImpl : IFilterCore
        {
            private ReportOptions m_reportOptions;

            public FilterCoreImpl(ReportOptions ro)
            {
                m_reportOptions = ro;
            }

            #region IFilterCore Members

            /// <summary>
            /// Throws on a null event; any event with IsAccess false is treated as a change.
            /// </summary>
            public bool Filter(FsEvent fsEvent)
            {
                if (fsEvent == null)
                    throw new ArgumentNullException("fsEvent");

                if (fsEvent.IsAccess == false)
                    return FilterChangesByFlags(fsEvent, m_reportOptions);
                else
                    return FilterAccessesByFlags(fsEvent, m_reportOptions);
            }

            #endregion IFilterCore Members
        }

        private FilterCoreImpl m_filterCore;

        public ReportOptionsFilter(ReportOptions reportOptions)
        {
            m_filterCore = new FilterCoreImpl(reportOptions);
        }

        #region SimpleFilter<FsEvent>

        /// <summary>
        /// Hands back the single core built in the constructor, so every call shares the same
        /// options.
        /// </summary>
        protected override IFilterCore CreateFilterCore()
        {
            return m_filterCore;
        }

        #endregion SimpleFilter<FsEvent>

        /// <summary>
        /// A successful change passes only when IncludeChanged is set, and a failed one only when
        /// IncludeFailures is set; with just IncludeFailures in the flags, a successful change
        /// returns false and a failed one returns true.
        /// </summary>
        public static bool FilterChangesByFlags(FsEvent fsce, ReportOptions reportFlags)
        {
            if (fsce.IsSuccess)
            {
                if (((int)reportFlags & (int)ReportOptions.IncludeChanged) > 0)
                    return true;
            }

            if (!fsce.IsSuccess)
            {
                if (((int)reportFlags & (int)ReportOptions.IncludeFailures) > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Accesses use the same scheme: IncludeRead admits successful reads, IncludeReadFailure
        /// admits failed ones, and with neither flag set every access is rejected.
        /// </summary>
        public static bool FilterAccessesByFlags(FsEvent fsae, ReportOptions reportFlags)
        {
            if (fsae.IsSuccess)
            {
                if (((int)reportFlags & (int)ReportOptions.IncludeRead) > 0)
                    return true;
            }

            if (!fsae.IsSuccess)
            {
                if (((int)reportFlags & (int)ReportOptions.IncludeReadFailure) > 0)
                    return true;
            }

            return false;
        }
    }
}
