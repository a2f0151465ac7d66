namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// An operation that works on the sessions and operations of the manager that runs it.
    /// </summary>
    internal interface IOpManagement<T> where T : Session
    {
        IOpManager<T> MessageHandler { get; set; }
    }
}
