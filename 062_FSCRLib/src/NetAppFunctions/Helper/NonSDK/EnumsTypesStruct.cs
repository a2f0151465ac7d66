/*
 * Result subclasses: command results add CLI text and an exit value, defaulting to null and 0, and
 * option results add a cluster constraint that defaults to None.
 */
namespace FSCRLib.NetAppFunctions.Helper.NonSDK
{
    #region CommandResult

    public class CommandResult : Result
    {
        public string cliOutput = null;
        public int cliResultValue = 0;
    }


    #endregion

    #region OptionResult

    public class OptionResult : Result
    {
        public ClusterConstraint clusterConstraint = ClusterConstraint.None;
    }

    #endregion
}
