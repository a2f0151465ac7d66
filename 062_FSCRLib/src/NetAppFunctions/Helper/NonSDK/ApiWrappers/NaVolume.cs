namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class NaVolume : BaseWrapper
    {
        /// <summary>
        /// Calls the 7-mode API method to get the root name of the current vfiler
        /// </summary>
        /// <returns>An instance of <see cref="NaRootName"/> that contains the root name of the currently active vfiler</returns>
        public NaRootName GetRootName()
        {
            RootNameMessage callmsg = new RootNameMessage();
            ResultMessage resultmsg = Connection.WriteRequest(callmsg);
            RootNameResultMessage rootresult = new RootNameResultMessage(resultmsg);
            return rootresult.RootName;
        }
    }
}
