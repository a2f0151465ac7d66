/*
 * Contract that reads the available containers as a sequence.
 */
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface IContainerService
    {
        IEnumerable<Container> Read();
    }
}
