using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Network;

/// <summary>
/// The stored computers counted by operating system version and by role.
/// </summary>
internal sealed class StatisticsCounters
{
    private Dictionary<string, int> countsByName;
    private Dictionary<ComputerRole, int> countsByRole;

    public Dictionary<string, int> GetCountsByName()
    {
        return countsByName;
    }

    public void SetCountsByName(Dictionary<string, int> value)
    {
        countsByName = value;
    }

    public Dictionary<ComputerRole, int> GetCountsByRole()
    {
        return countsByRole;
    }

    public void SetCountsByRole(Dictionary<ComputerRole, int> value)
    {
        countsByRole = value;
    }
}
