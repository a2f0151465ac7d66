/*
 * Holds the task settings, omit list, identity translator and name resolver shared by filter
 * providers, and picks the FileEvent filter that matches a server's log format. GetFileEventFilter
 * maps each WinLog value to a format-specific filter. Five of the seven handled cases pass 20000
 * to their filter. W2K8 chains an OA filter with a security event filter when a name resolver is
 * present, NetApp C-mode uses the node's volume map, and Isilon uses the task's failure statuses
 * and omit setting. Any other log type yields null, which callers have to handle.
 */
using System.Collections.Generic;
using FSCRLib.TaskInfo.Version2;
using EllaVan.Parsers;
using FSCRLib.ServerAnalysis;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.Omits;
using FSCRLib.EventAnalysis.FileShares;
using FSCRLib.Tracing;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis
{
    internal class FilterProviderBase
    {
        #region Constructors

        /// <summary>
        /// The arguments are stored as given, without null checks.
        /// </summary>
        public FilterProviderBase(CTaskInfo taskInfo, IOmitListProvider omitProvider, IIdentityTranslator identityTranslator, NameResolver nameResolver)
        {
            this.taskInfo = taskInfo;
            this.iolp = omitProvider;
            this.iit = identityTranslator;
            this.nr = nameResolver;
        }

        #endregion

        // fields
        protected CTaskInfo taskInfo;
        protected IIdentityTranslator iit;
        protected NameResolver nr;
        protected IOmitListProvider iolp;
        protected bool reportAuditAceChanges;

        // properties
        public bool     ReportAuditAceChanges
        {
            // Defaults to false until set.
            get { return this.reportAuditAceChanges; }
            set { this.reportAuditAceChanges = value; }
        }

        public IFilter<FileEvent> GetFileEventFilter(FSCRLib.ServerAnalysis.BaseNode item, WinLog logType)
        {
            IFilter<FileEvent> fileEventFilter = null;
            switch (logType)
            {
                case WinLog.W2K:
                    fileEventFilter = new W2kOaFilter(20000);
                    break;
                case WinLog.Celerra:
                    fileEventFilter = new CelerraOaFilter(20000);
                    break;
                // Both NetApp log formats get the same filter.
                case WinLog.NetApp: case WinLog.NetApp18:
                    fileEventFilter = new NetAppOaFilter(20000);
                    break;
                case WinLog.W2K3:
                    fileEventFilter = new W2k3OaFilter(20000);
                    break;
                case WinLog.W2K8:
                    // The chain holds one filter when nr is null and two otherwise, with the OA
                    // filter first.
                    List<IFilter<FileEvent>> filters = new List<IFilter<FileEvent>>();
                    filters.Add(new W2k8OaFilter(20000));
                    if (nr != null)
                    {
                        filters.Add(new W2k8SecurityEventFilter(nr));
                    }
                    fileEventFilter = new FilterChain<FileEvent>(filters);
                    break;
                case WinLog.NetAppCMode:
                    // item is used only in this case, so other log types tolerate a null item.
                    fileEventFilter = new NetAppCModeFilter(item.VolumeData.VolumesMap);
                    break;
                case WinLog.Isilon:
                    // taskInfo is read only for Isilon logs.
                    fileEventFilter = new IsilonFilter(taskInfo.IsilonFailureNtStatuses, taskInfo.IsilonOmitSystemSecurityAccess);
                    break;
            }
            return fileEventFilter;
        }


    }
}
