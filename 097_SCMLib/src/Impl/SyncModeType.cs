namespace SCMLib.Impl
{
    /// <summary>
    /// Defines snapshot sync modes
    /// </summary>
    public enum SyncModeType
    {
        /// <summary>
        /// None sync
        /// </summary>
        None = 0, 

        /// <summary>
        /// Synchronisation from host to agent
        /// </summary>
        FromHostToAgent = 1, 
        
        /// <summary>
        /// Synchronization from agent to host
        /// </summary>
        FromAgentToHost = 2
    }
}
