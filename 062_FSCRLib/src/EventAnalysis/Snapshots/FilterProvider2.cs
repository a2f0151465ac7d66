/*
 * Builds the two filter chains applied to snapshot analysis events: one for read accesses and one
 * for modifications. Each property get clears both lists and refills them with new filter
 * instances before wrapping one list in a FilterChain. As a result, separate calls never share
 * filter objects.
 */
using System.Collections.Generic;

using EllaVan.Parsers;

using FSCRLib.Omits;
using FSCRLib.ServerAnalysis;
using FSCRLib.TaskInfo.Version2;
using FSCRLib.DatabaseManagement.NG;

using FSCRLib.EventAnalysis.Filters;
using FSCRLib.EventAnalysis.Paths;

using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;


namespace FSCRLib.EventAnalysis.Snapshots
{
    internal class FilterProvider2:FilterProviderBase
    {
        
        private List<IFilter<FsEvent>> accessFilters = new List<IFilter<FsEvent>>();
        private List<IFilter<FsEvent>> changeFilters = new List<IFilter<FsEvent>>();

        public FilterProvider2(CTaskInfo taskInfo, IOmitListProvider omitListProvider, IIdentityTranslator iit):base(taskInfo, omitListProvider, iit, null)
        {
        }


        private void Init()
        {
            accessFilters.Clear();
            changeFilters.Clear();
            // Read-type changes are kept first and are then passed to AccessEventsFilter.
            accessFilters.Add(new ChangeFilter(ChangeFilter.ReadTypes));
            accessFilters.Add(new AccessEventsFilter(50));

            // The change chain first keeps modify types. The property processor then drops ACEs
            // that did not change, and UserSplitter and the three combiners follow in this order.
            changeFilters.Add(new ChangeFilter(ChangeFilter.ModifyTypes));
            changeFilters.Add(new Filters.PropertyProcessor(iit, new WellKnownPropertyInfo(), false, true, true, reportAuditAceChanges));//remove unchanged ACEs
            changeFilters.Add(new Filters.UserSplitter());
            changeFilters.Add(new Filters.SplittedChangeCombiner(1000));
            changeFilters.Add(new Filters.ModifyCombiner3(1000));
            changeFilters.Add(new Filters.AddOrRemoveCombiner2(1000));

        }

        public FilterChain<FsEvent> AccessesFilters
        {
            get
            {
                this.Init();
                return new FilterChain<FsEvent>(this.accessFilters);
            }

        }

        public FilterChain<FsEvent> ChangesFilters
        {
            get
            {
                this.Init();
                return new FilterChain<FsEvent>(this.changeFilters);
            }

        }

    }
}
