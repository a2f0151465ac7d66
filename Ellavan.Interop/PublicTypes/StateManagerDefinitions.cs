namespace Ellavan.Interop.PublicTypes
{
    /// <summary>
    /// Names of the configuration server's state tree: STATE/&lt;container&gt;/&lt;agent&gt; with the
    /// agent's state and assign time, and its targets' states under "targets".
    /// </summary>
    public static class StateManagerDefinitions
    {
        public const string ROOT_STATE_NODE_NAME = "STATE";
        public const string NODE_TARGETS = "targets";
        public const string ATTR_ASSIGN_TIME = "assign_time";
        public const string ATTR_CUSTOM_STATE = "custom_state";
        public const string STATUS_OK = "ok";
        public const string STATUS_WARNING = "warning";
        public const string STATUS_ERROR = "error";
    }
}
