namespace SCMLib.Agent.Operations
{
    public enum OperationStatusType
    {
        Running,
        Finished
    }
}
