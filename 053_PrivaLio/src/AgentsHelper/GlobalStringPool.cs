namespace GLOBALS
{
    /// <summary>
    /// Messages of the agent file-version exchange; {0} is the agent product name.
    /// </summary>
    internal static class GlobalStringPool
    {
        internal const string pingMessageTemplate = "{0}:getfileversions";
        internal const string terminateMessageTemplate = "{0}:terminate";
        internal const string acceptMessageTemplate = "{0}:accepted";
    }
}
