using System;

namespace Ellavan.Spa.Sit.GroupMembers
{
    /// <summary>
    /// The agent's own connection to its domain: lookups run through the agent's elevation.
    /// </summary>
    public class SharePointConnection
    {
        private readonly Action<Action> _runElevated;

        public SharePointConnection(Action<Action> runElevated)
        {
            _runElevated = runElevated;
        }

        public IGroupMembersPagedAsyncLookup CreateLookup()
        {
            return new GroupMembersPagedAsyncLookup(null, _runElevated);
        }
    }
}
