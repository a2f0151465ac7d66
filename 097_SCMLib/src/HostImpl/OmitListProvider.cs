/*
 * Supplies the omit, compression and registry-key lists for one monitored object, each read from a
 * fixed .omt file in the SCMLib directory. Each getter reads its file on the first call, keeps the
 * result in a field and reuses it afterwards. File problems are passed to the error listener given
 * to the constructor. Extra omit records from the caller are appended only to the two report lists
 * built from omit_report.omt.
 */
using System.Collections.Generic;
using System.Linq;
using SCMLib.Omits;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.HostImpl
{
    public class OmitListProvider : IOmitListProvider
    {
        readonly IErrorListener errorListener;
        /// <summary>
        /// Extra omit lines added after the lines of omit_report.omt; null means none. The sequence
        /// is enumerated separately by each of the two report-list getters that use it.
        /// </summary>
        readonly IEnumerable<string> omitRecords;
        readonly string moName;

        /// <summary>
        /// Parsed omit_report.omt entries, cached once and shared by every OmitReportList built in
        /// GetOmitReportList.
        /// </summary>
        ICollection<OmitReportEntry> cvSoftware;
        /// <summary>
        /// Parsed omit_store.omt entries; the list object itself is rebuilt on each call so that it
        /// can carry a server name.
        /// </summary>
        ICollection<OmitReportEntry> omitStoreList;
        OmitRecordOrDetails recordOrDetails;
        OmitCollectList omitList;
        OmitCollectList omitSitList;
        OmitErrorFilter errorFilter;
        CustomRegistryKeyList customRegistryKeys;
        CompressionList  compressionList;

        public OmitListProvider(string moName,IErrorListener iel, IEnumerable<string> omitRecords)
        {
            this.moName = moName;
            this.errorListener = iel;
            this.omitRecords = omitRecords;
        }

        public virtual CompressionList GetCompressionList()
        {
            if (this.compressionList == null)
            {
                string filename = Funcs.Combine(Funcs.GetSCMLibDirectory(), "compression.omt");
                this.compressionList = new CompressionList(moName, CompressionList.ReadFile(filename, errorListener));
            }

            return this.compressionList;
        }

        public virtual CustomRegistryKeyList GetCustomRegistryKeysList()
        {
            if (this.customRegistryKeys == null)
            {
                string filename = Funcs.Combine(Funcs.GetSCMLibDirectory(), "customRegistryKeys.omt");
                this.customRegistryKeys = new CustomRegistryKeyList(moName, CustomRegistryKeyList.ReadFile(filename, errorListener));
            }

            return this.customRegistryKeys;
        }

        public virtual OmitCollectList GetOmitCollectList()
        {
            if (this.omitList == null)
            {
				string filename = Funcs.Combine(Funcs.GetSCMLibDirectory(), "omit_collect.omt");
                this.omitList = new OmitCollectList(moName, OmitCollectList.ReadFile(filename, errorListener));
            }

            return this.omitList;
        }

        /// <summary>
        /// Same type as the collect list, but read from its own file, omit_sit_collect.omt, and
        /// cached separately.
        /// </summary>
        public virtual OmitCollectList GetOmitSitCollectList()
        {
            if (this.omitSitList == null)
            {
                string filename = Funcs.Combine(Funcs.GetSCMLibDirectory(), "omit_sit_collect.omt");
                this.omitSitList = new OmitCollectList(moName, OmitCollectList.ReadFile(filename, errorListener));
            }

            return this.omitSitList;
        }

        /// <summary>
        /// Only the raw entries are cached; each call returns a new OmitReportList bound to moName
        /// and the given server name.
        /// </summary>
        public virtual OmitReportList GetOmitStoreList(string serverName)
        {
            if (this.omitStoreList == null)
            {
                var file = Funcs.Combine(Funcs.GetSCMLibDirectory(), "omit_store.omt");
                omitStoreList = OmitReportList.ReadFile(file, errorListener);
            }

            return new OmitReportList(this.moName, serverName, omitStoreList);
        }

        public virtual OmitReportList GetOmitReportList(string serverName)
        {
            if (cvSoftware == null)
            {
                var file = Funcs.Combine(Funcs.GetSCMLibDirectory(), "omit_report.omt");
                // File lines come first and the extra records follow, so the combined sequence is
                // parsed as a single omit file.
                var lines = omitRecords == null
                    ? OmitReader.ReadOmitFile(file)
                    : OmitReader.ReadOmitFile(file).Concat(omitRecords);

                // Parse errors are wrapped with the file name before they reach the error
                // listener.
                cvSoftware = OmitReportList.ReadLines(lines, new ParseExceptionListener(file, errorListener));
            }

            return new OmitReportList(moName, serverName, cvSoftware);
        }

        /// <summary>
        /// Reads omit_report.omt again, independently of GetOmitReportList, and parses it into
        /// record-or-details rules that are cached on their own.
        /// </summary>
        public virtual OmitRecordOrDetails GetOmitReportArList()
        {
            if (recordOrDetails == null)
            {
                var file = Funcs.Combine(Funcs.GetSCMLibDirectory(), "omit_report.omt");

                var lines = omitRecords == null
                    ? OmitReader.ReadOmitFile(file)
                    : OmitReader.ReadOmitFile(file).Concat(omitRecords);

                recordOrDetails = new OmitRecordOrDetails(OmitRecordOrDetails.ReadLines(lines, new ParseExceptionListener(file, errorListener)), moName);
            }
            return recordOrDetails;
        }

        public virtual OmitErrorFilter GetOmitErrorFilter()
        {
            if (errorFilter == null)
            {
                var filename = Funcs.Combine(Funcs.GetSCMLibDirectory(), "omit_error_filter.omt");
                errorFilter = new OmitErrorFilter(OmitErrorFilter.ReadFile(filename, errorListener), moName);
            }
            return errorFilter;
        }
    }
}
