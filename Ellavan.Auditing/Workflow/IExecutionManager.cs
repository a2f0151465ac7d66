namespace Ellavan.Auditing.Workflow
{
    /// <summary>One step of a run: executing it does its work or throws.</summary>
    public interface IExecutionManager
    {
        void Execute();
    }

    /// <summary>A run over a whole container (all its scope items).</summary>
    public abstract class ContainerWorkflowExecutionManager : IExecutionManager
    {
        public abstract void Execute();
    }

    /// <summary>A run over one scope item of a container.</summary>
    public abstract class ScopeItemWorkflowExecutionManager : IExecutionManager
    {
        public abstract void Execute();
    }
}
