namespace SCMLib.HostImpl
{
    /// <summary>
    /// File names of the host's plan folders.
    /// </summary>
    internal static class Constants
    {
        public const string HostPlanStateFileName = "PlanState.xml";
    }
}
