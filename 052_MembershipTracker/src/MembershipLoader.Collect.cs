/// <summary>
/// The half of MembershipLoader that was not shipped: a found user with the groups of its token;
/// a user the writer cannot place gives null, which Convert drops.
/// </summary>
internal sealed partial class MembershipLoader
{
    UserMembership CollectUserMembership(ISearchResult result)
    {
        MembershipTracker.Interfaces.Data.IUser2 user = _handler.CreateUser(result.GetProperties());
        if (user == null)
        {
            return null;
        }
        return _handler.CreateMembership(user, ToMemberships(result));
    }
}
