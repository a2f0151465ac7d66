namespace Ellavan.Spa.Core.Configurations.Interfaces.Nodes
{
    /// <summary>
    /// The SPA collector's group membership node.
    /// </summary>
    public class Membership : Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Membership
    {
    }
}
