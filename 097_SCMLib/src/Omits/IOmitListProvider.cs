namespace SCMLib.Omits
{
    /// <summary>
    /// Supplies the exclusion lists and filters that apply at each stage of a run for one plan
    /// (collection, state-in-time collection, storing, reporting, the archive, errors, compression).
    /// </summary>
    public interface IOmitListProvider
    {
        CompressionList GetCompressionList();
        CustomRegistryKeyList GetCustomRegistryKeysList();
        OmitCollectList GetOmitCollectList();
        OmitCollectList GetOmitSitCollectList();
        OmitReportList GetOmitStoreList(string serverName);
        OmitReportList GetOmitReportList(string serverName);
        OmitRecordOrDetails GetOmitReportArList();
        OmitErrorFilter GetOmitErrorFilter();
    }
}
