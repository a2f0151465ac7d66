using System;

namespace Ellavan.Spa.Core.Configurations.Interfaces
{
    /// <summary>
    /// How the collector's SharePoint part is deployed; the copy constructor takes all three values.
    /// </summary>
    public class DeployConfiguration
    {
        public DeployConfiguration()
        {
        }

        public DeployConfiguration(DeployConfiguration other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            DeploymentMethod = other.DeploymentMethod;
            TargetComputer = other.TargetComputer;
            DeployTimeout = other.DeployTimeout;
        }

        public DeploymentMethod DeploymentMethod { get; set; }

        public string TargetComputer { get; set; }

        public TimeSpan DeployTimeout { get; set; }
    }
}
