namespace SCMLib.Agent
{
    /// <summary>
    /// Names and defaults the agent's plan configs and HTTP session share.
    /// </summary>
    internal static class Constants
    {
        /// <summary>The event-log collection way a plan config takes when the host names none (as Version3's default).</summary>
        public const string DefaultUseDotNetToCollectEventLogs = "DotNet";

        /// <summary>The converted config's parameter name.</summary>
        public const string Data = "data";

        public const string FormatIsNotSupported = "Format {0} is not supported";

        /// <summary>Agent messages go to the host as form posts.</summary>
        public const string HttpWebRequestMethod = "POST";
    }
}
