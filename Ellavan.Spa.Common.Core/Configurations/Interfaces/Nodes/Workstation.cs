namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    /// <summary>
    /// The collector's logon (workstation) settings node.
    /// </summary>
    public class Workstation
    {
        public string Name { get { return "Logon"; } }

        public string Enabled { get { return "Enabled"; } }
    }
}
