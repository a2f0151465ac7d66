/*
 * IGroup names a group within a domain; IGroup2 adds the SID that Group equality relies on.
 */
namespace MembershipTracker.Interfaces.Data
{
    public interface IGroup
    {
        string Domain { get; }

        string GroupName { get; }
    }

    public interface IGroup2 : IGroup
    {
        string GroupSid { get; }
    }
}
