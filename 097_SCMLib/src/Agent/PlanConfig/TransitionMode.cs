namespace SCMLib.Agent.PlanConfig
{
    /// <summary>
    /// How a plan collects from its servers: through an agent installed on each, or without.
    /// </summary>
    public enum TransitionMode
    {
        AgentLess,
        AgentMode
    }
}
