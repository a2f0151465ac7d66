/*
 * Holds the long-term and database container lists of a state-in-time configuration and renders
 * them as text.
 */
using System.Collections.Generic;
using System.Text;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
    public class StateInTimeConfiguration
    {
        /// <summary>
        /// The lists are readonly fields but handed out mutable through the properties, so callers
        /// fill them in place and they are never null.
        /// </summary>
        private readonly List<StateInTimeContainerInfo> longTermContainers = new List<StateInTimeContainerInfo>();

        private readonly List<StateInTimeContainerInfo> databaseContainers = new List<StateInTimeContainerInfo>();

        public List<StateInTimeContainerInfo> LongTermContainers => longTermContainers;

        public List<StateInTimeContainerInfo> DatabaseContainers => databaseContainers;

        /// <summary>
        /// Returns string with list of containers: long term and database.
        /// </summary>
        /// <returns>String with all defined containers.</returns>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            // Headers are written even for empty lists, so an empty configuration prints only the
            // two heading lines.
            buffer.AppendLine(@"Long term containers");
            LongTermContainers.ForEach(container => buffer.AppendLine(container.ToString()));

            buffer.AppendLine(@"Database containers");
            DatabaseContainers.ForEach(container => buffer.AppendLine(container.ToString()));

            return buffer.ToString();
        }
    }
}
