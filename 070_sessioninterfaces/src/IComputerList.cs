using System.Collections.Generic;

namespace sessioninterfaces
{
    /// <summary>
    /// A set of computers, the selected server and dump, and the managed object path.
    /// </summary>
    public interface IComputerList
    {
        List<IComputer> ComputerList { get; set; }
        string SelectServer { get; set; }
        string SelectDump { get; set; }
        string PathManagedObject { get; set; }
    }
}
