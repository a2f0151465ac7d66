/*
 * Autosave naming by timestamp or counter, and HTTP or HTTPS transport; zero is each enum's
 * default.
 */
namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
    #region AutosaveExtension

    public enum AutosaveExtension
    {
        Timestamp = 0,
        Counter = 1,
    }

    #endregion

    #region NaTransportType

    public enum NaTransportType
    {
        Http = 0,
        Https = 1,
    }

    #endregion
}
