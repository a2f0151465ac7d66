/*
 * XML API copies of cluster constraint and result status, numbered like the NonSDK versions, so a
 * cast through int maps one onto the other.
 */
namespace FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi
{
    public enum ClusterConstraint
    {
        None = 0,
        SamePreferred = 1,
        SameRequired = 2,
        OnlyOne = 3,
        Unknown = 4,
    }

    #region NetAppResultStatus

    public enum NetAppResultStatus
    {
        Failed = 0,
        Passed = 1
    }

    #endregion
}
