/*
 * Splits the security detail of file-system events into separate audit, ownership and permissions
 * details, and can drop parts according to Filtering flags. The detail-level SplitSecurity does
 * the work. Its FsEvent overload turns the result into one cloned event per detail. Its
 * AnalyzedEvent overload rebuilds both detail lists on a shallow copy. As an AlteringFilter2, the
 * class hands its base a core whose Mangle calls the unfiltered FsEvent overload for each event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Properties;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    internal class PropertySplitter : AlteringFilter2<FsEvent>
    {
        private static List<string> _fileSecurityShortNames;
        /// <summary>
        /// One core per filter instance, so CreateFilterCore returns the same object on every call.
        /// </summary>
        private FilterCoreImpl _filterCore = new FilterCoreImpl();

        static PropertySplitter()
        {
            _fileSecurityShortNames = new List<string>(
                new[] { TechnicalResources.FileAuditProperty,
                        TechnicalResources.FileOwnershipProperty,
                        TechnicalResources.FilePermissionsProperty });
        }

        protected override FilterCore CreateFilterCore()
        {
            return _filterCore;
        }

        /// <summary>
        /// This is an iterator, so the null check runs only when enumeration starts, not when the
        /// method is called. With Filtering.None, an event holding one file-security detail and one
        /// other detail yields four events, each carrying a single detail.
        /// </summary>
        internal static IEnumerable<FsEvent> SplitSecurity(FsEvent fsEvent, Filtering filtering)
        {
            if (fsEvent == null) throw new ArgumentNullException("fsEvent");

            foreach (FsDetail fsDetail in SplitSecurity(fsEvent.Details, filtering))
            {
                FsEvent fsEventCopy = (FsEvent)fsEvent.Clone();
                // Each clone is emptied and given exactly one split detail.
                fsEventCopy.Details.Clear();
                fsEventCopy.Details.Add(fsDetail);
                yield return fsEventCopy;
            }
        }

        /// <summary>
        /// Not an iterator, so a null argument throws at once. Both DetailsList and
        /// PossibleDetailsList on the copy are cleared and refilled from the split of the source
        /// event's lists.
        /// </summary>
        internal static AnalyzedEvent SplitSecurity(AnalyzedEvent @event, Filtering filtering)
        {
            if (@event == null) throw new ArgumentNullException("fsEvent");

            AnalyzedEvent copy = @event.ShallowCopy();

            copy.DetailsList.Clear();
            foreach (FsDetail fsDetail in SplitSecurity(@event.DetailsList, filtering))
            {
                copy.DetailsList.Add(fsDetail);
            }

            copy.PossibleDetailsList.Clear();
            foreach (FsDetail fsDetail in SplitSecurity(@event.PossibleDetailsList, filtering))
            {
                copy.PossibleDetailsList.Add(fsDetail);
            }

            return copy;
        }

        /// <summary>
        /// A FileSecurity or RootFolderPermissions detail is replaced by renamed clones of itself:
        /// audit unless SaclFiltered, ownership and permissions unless DaclFiltered. Any other
        /// detail is cloned unless BaseDataFiltered is set, and is dropped otherwise. For example,
        /// SaclFiltered turns a security detail into ownership plus permissions, and setting both
        /// flags removes it entirely.
        /// </summary>
        internal static IEnumerable<FsDetail> SplitSecurity(IEnumerable<FsDetail> @event, Filtering filtering)
        {
            if (@event == null) throw new ArgumentNullException("event");

            foreach (FsDetail fsDetail in @event)
            {
                if (fsDetail.PropName == TechnicalResources.FileSecurityProperty ||
                    fsDetail.PropName == TechnicalResources.RootFolderPermissionsProperty)
                {
                    List<string> shortNames = new List<string>();
                    if ((filtering & Filtering.SaclFiltered) == 0)
                    {
                        shortNames.Add(TechnicalResources.FileAuditProperty);
                    }
                    if ((filtering & Filtering.DaclFiltered) == 0)
                    {
                        shortNames.Add(TechnicalResources.FileOwnershipProperty);
                        shortNames.Add(TechnicalResources.FilePermissionsProperty);
                    }
                    foreach (FsDetail item in GetPartialFileSecurityProperties(fsDetail, shortNames))
                        yield return item;
                }
                else if ((filtering & Filtering.BaseDataFiltered) == 0)
                {
                    // Preserve all other details in the list,
                    // i.e. pass them through the filter
                    yield return (FsDetail)fsDetail.Clone();
                }
            }
        }

        /// <summary>
        /// Built eagerly: one clone per name, identical to the source except for PropName. An empty
        /// name list gives an empty result.
        /// </summary>
        static IEnumerable<FsDetail> GetPartialFileSecurityProperties(FsDetail fileSecurityProperty, IEnumerable<string> shortProperyNames)
        {
            List<FsDetail> results = new List<FsDetail>();

            foreach (string propertyName in shortProperyNames)
            {
                FsDetail tempDetail = (FsDetail)fileSecurityProperty.Clone();
                tempDetail.PropName = propertyName;
                results.Add(tempDetail);
            }
            return results;
        }

        /// <summary>
        /// Filtering.None keeps every security part and every other detail.
        /// </summary>
        public static IEnumerable<FsEvent> SplitSecurity(FsEvent fsEvent)
        {
            return SplitSecurity(fsEvent, Filtering.None);
        }

        public static AnalyzedEvent SplitSecurity(AnalyzedEvent @event)
        {
            return SplitSecurity(@event, Filtering.None);
        }

        private sealed class FilterCoreImpl : FilterCore
        {
            public override IEnumerable<FsEvent> Mangle(FsEvent fsEvent)
            {
                return SplitSecurity(fsEvent);
            }
        }
    }
}
