/*
 * Sits in front of another FsEvent output conveyer and passes events through a fixed filter chain.
 * The chain holds a filter built from the report options and the omit-list provider's
 * store-process filter. The chain is built once, in the constructor, with the wrapped conveyer as
 * its final output. Write and Flush only forward to the head of that chain.
 */
using System.Collections.Generic;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.Impl
{
    class CommonFiltersOutput : FSCRLib.Streams.Util.IOutputConveyer<DatabaseManagement.NG.FsEvent>
    {
        private IOutputConveyer<DatabaseManagement.NG.FsEvent> m_filters;
        private IOutputConveyer<DatabaseManagement.NG.FsEvent> m_outputConveyer;
        private FSCRLib.Omits.IOmitListProvider m_omitListProvider;
        private FSCRLib.TaskInfo.ReportOptions m_reportOptions;
        
        public CommonFiltersOutput(IOutputConveyer<DatabaseManagement.NG.FsEvent> outputConveyer, 
            FSCRLib.TaskInfo.ReportOptions reportOptions,
            FSCRLib.Omits.IOmitListProvider omitListProvider)
        {
            // All three fields must be assigned before CreateFilters, because it reads them.
            m_reportOptions = reportOptions;
            m_omitListProvider = omitListProvider;
            m_outputConveyer = outputConveyer;
            CreateFilters();
        }

        /// <summary>
        /// The ReportOptionsFilter is added to the list before the omit-list filter.
        /// </summary>
        private void CreateFilters()
        {
            List<IFilter<DatabaseManagement.NG.FsEvent>> filters
                = new List<IFilter<DatabaseManagement.NG.FsEvent>>();
            filters.Add(new FSCRLib.EventAnalysis.Filters.ReportOptionsFilter(m_reportOptions));
            filters.Add(m_omitListProvider.GetOmitStoreProcessFilter());

            // Only the chain's head is kept. The wrapped conveyer is reached through the chain,
            // never called directly.
            m_filters = new FilterChain<DatabaseManagement.NG.FsEvent>(filters).CreateOutputConveyer(m_outputConveyer);
        }

        #region IOutputConveyer<FsEvent> Members

        /// <summary>
        /// Each event goes through the filter chain, which decides what reaches the wrapped
        /// conveyer.
        /// </summary>
        public void Write(DatabaseManagement.NG.FsEvent item)
        {
            m_filters.Write(item);
        }

        /// <summary>
        /// Flush also goes through the chain, so the filters handle it before the wrapped conveyer
        /// does.
        /// </summary>
        public void Flush()
        {
            m_filters.Flush();
        }

        #endregion
    }
}
