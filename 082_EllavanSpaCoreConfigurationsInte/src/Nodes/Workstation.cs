namespace Ellavan.Spa.Core.Configurations.Interfaces.Nodes
{
    /// <summary>
    /// The SPA collector's logon node, which also says whether MAC addresses are resolved.
    /// </summary>
    public class Workstation : Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Workstation
    {
        public string ResolveMacAddress { get { return "ResolveMacAddress"; } }
    }
}
