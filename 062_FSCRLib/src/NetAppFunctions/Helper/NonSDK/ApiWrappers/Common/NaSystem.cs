/*
 * Fetches the system version: sends a VersionMessage over the connection, wraps the reply in
 * VersionResultMessage and returns its parsed NaVersion.
 */
using System;
using global::FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common
{
    public class NaSystem : BaseWrapper
    {
        public NaVersion GetVersion()
        {
            VersionMessage msg = new VersionMessage();
            VersionResultMessage result = new VersionResultMessage(this.Connection.WriteRequest(msg));
            return result.Version;
        }
    }
}
