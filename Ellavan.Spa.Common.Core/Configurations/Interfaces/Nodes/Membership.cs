namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    /// <summary>
    /// The group membership settings node.
    /// </summary>
    public class Membership
    {
        public string Name { get { return "Membership"; } }

        public string Enabled { get { return "Enabled"; } }
    }
}
