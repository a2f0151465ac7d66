/*
 * Holds one snapshot of an agent: a computer state, an agent state and a disabled flag, and
 * renders them as a sectioned text report. Either state may be null, depending on which
 * constructor built it. The Has properties and ToString check for null before touching either
 * part.
 */
using System;
using System.Text;

namespace UAVR.AgentStatuses
{
    [Serializable]
    public class Status
    {
        public Ellavan.UAVR.Server.Interfaces.AgentStatuses.ComputerState ComputerState { get; set; }
        public Ellavan.UAVR.Server.Interfaces.AgentStatuses.AgentState AgentState { get; set; }
        public Boolean IsDisabled { get; set; }

        public Boolean IsOwnedBy(String ownerName) => HasInstallationInfo && AgentState.CurrentOwner != null && StringComparer.InvariantCultureIgnoreCase.Compare(AgentState.CurrentOwner, ownerName) != 0;

        /// <summary>
        /// Both arguments may be null, and IsDisabled starts as false until set.
        /// </summary>
        public Status(Ellavan.UAVR.Server.Interfaces.AgentStatuses.ComputerState computerState,
            Ellavan.UAVR.Server.Interfaces.AgentStatuses.AgentState AgentState)
        {
            this.ComputerState = computerState;
            this.AgentState = AgentState;
        }

        /// <summary>
        /// Leaves AgentState null, so HasInstallationInfo is false for such an instance.
        /// </summary>
        public Status(Ellavan.UAVR.Server.Interfaces.AgentStatuses.ComputerState sourceComputerState)
            : this(sourceComputerState, null)
        { }

        /// <summary>
        /// Leaves ComputerState null, so HasInitialComputerInfo is false.
        /// </summary>
        public Status(Ellavan.UAVR.Server.Interfaces.AgentStatuses.AgentState AgentState)
            : this(null, AgentState)
        { }

        /// <summary>
        /// True only when both the agent state and its installation state are present; ToString
        /// repeats this check for its third section.
        /// </summary>
        public Boolean HasInstallationInfo => AgentState != null && AgentState.InstallationState != null;

        public Boolean HasInitialComputerInfo => ComputerState != null;

        /// <summary>
        /// Builds three headed sections, each ending in a blank line, printing a placeholder when a
        /// part is missing. For example, a Status built only from a computer state prints its
        /// details, then the not-connected line and the installation warning.
        /// </summary>
        public override String ToString()
        {
            var result = new StringBuilder();

            result.AppendLine($"IsDisabled:'{IsDisabled}'");

            result.AppendLine("----------- Source Computer ----------------");
            if (ComputerState != null)
            {
                result.AppendLine(ComputerState.ToString());
            }
            else
            {
                result.AppendLine("There is no Source Computer.");
            }
            result.AppendLine();

            result.AppendLine("----------- Core Service State ----------------");
            if (AgentState != null)
            {
                result.AppendLine(AgentState.ToString());
            }
            else
            {
                result.AppendLine("Core Service didn't connected yet.");
            }
            result.AppendLine();

            result.AppendLine("----------- Core Service Installation State ----------------");
            if (AgentState != null && AgentState.InstallationState != null)
            {
                result.AppendLine(AgentState.InstallationState.ToString());
            }
            else
            {
                result.AppendLine("WARNING. Not Installation state. ");
            }

            result.AppendLine();

            return result.ToString();
        }
    }
}
