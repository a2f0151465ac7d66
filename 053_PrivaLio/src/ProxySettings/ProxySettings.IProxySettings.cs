/*
 * Describes a proxy endpoint as an address and port, plus an authorization flag and a login and
 * password pair.
 */
namespace PrivaLio.ProxySettings
{
    public interface IProxySettings
    {
        #region Properties
        bool PrxyUseAuthorization { get; set; }
        string PrxyAddress { get; set; }
        int PrxyPort { get; set; }
        string PrxyUserLogin { get; set; }
        string PrxyUserPassword { get; set; } 
        #endregion
    }
}
