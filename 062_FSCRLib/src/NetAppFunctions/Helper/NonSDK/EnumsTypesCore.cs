/*
 * Shared enums for the NetApp helper: cluster constraint kinds, pass or fail status, and HTTP or
 * HTTPS transport; None, Failed and Http are 0, the default values.
 */
namespace FSCRLib.NetAppFunctions.Helper.NonSDK
{
    #region ClusterConstraint

    public enum ClusterConstraint
    {
        None = 0,
        SamePreferred = 1,
        SameRequired = 2,
        OnlyOne = 3,
        Unknown = 4,
    }

    #endregion

    #region NetAppResultStatus

    public enum NetAppResultStatus
    {
        Failed = 0,
        Passed = 1
    }


    #endregion

    #region NetAppTransportType

    public enum NetAppTransportType
    {
        Http = 0,
        Https = 1,
    }

    #endregion
}
