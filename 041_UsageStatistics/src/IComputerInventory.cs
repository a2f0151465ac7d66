/*
 * Returns the known computers read-only and offers a Refresh call.
 */
using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Network;

internal interface IComputerInventory
{
    IReadOnlyCollection<Computer> GetComputers();
    void Refresh();
}
