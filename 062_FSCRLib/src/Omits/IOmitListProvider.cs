/*
 * One source for the omit lists and filters used when storing, reporting and collecting, plus
 * supported agent versions, the OmitTokeGroupsList and a custom SACL.
 */
using PrivaLio.AgentsUpgrade;

namespace FSCRLib.Omits
{
    public interface IOmitListProvider
    {
        OmitReportList GetOmitStoreList();
        OmitReportList GetOmitReportList();
        OmitCollectList GetOmitCollectList();
        OmitProcessFilter GetOmitStoreProcessFilter();
        OmitErrorFilter GetOmitErrorFilter();
        SupportedAgentVersions GetSupportedAgentVersions();
        OmitTokeGroupsList GetOmitTokeGroupsList();
        CustomSacl GetCustomSacl();
    }
}
