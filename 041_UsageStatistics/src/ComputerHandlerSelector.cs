using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.ViewModels.Common;

/// <summary>
/// The computers the last examination reached: the workstations of its reasons, read once after
/// each Refresh from the examine command's finished run (none while it has not succeeded).
/// </summary>
internal sealed class ComputerHandlerSelector : IComputerInventory
{
    private readonly IStateHolder stateHolder;
    private IReadOnlyCollection<Computer> computers;

    public ComputerHandlerSelector(IStateHolder stateHolder)
    {
        this.stateHolder = stateHolder;
    }

    public IReadOnlyCollection<Computer> GetComputers()
    {
        if (computers == null)
        {
            var execution = stateHolder.ExamineCommand.Execution;
            computers = execution.IsSuccessfullyCompleted
                ? execution.Result.Reasons.Select(reason => reason.Workstation).Distinct().ToList()
                : new List<Computer>();
        }

        return computers;
    }

    public void Refresh()
    {
        computers = null;
    }
}
