/*
 * IUser identifies a user by name and domain; IUser2 adds the SID, which User stores.
 */
namespace MembershipTracker.Interfaces.Data
{
    public interface IUser
    {
        string UserName
        {
            get;
        }

        string DomainName
        {
            get;
        }

    }

    public interface IUser2 : IUser
    {
        string UserSid
        {
            get;
        }
    }
}
