using System.DirectoryServices.AccountManagement;
using Ellavan.ALE.DomainModel.Security;

internal sealed partial class ActiveDirectoryUserManager
{
    /// <summary>
    /// Finds the user in the context; a name the directory does not know is an account error.
    /// </summary>
    private static UserPrincipal GetUserPrincipal(PrincipalContext context, string userName, IdentityType identityType)
    {
        UserPrincipal principal = UserPrincipal.FindByIdentity(context, identityType, userName);
        if (principal == null)
            throw new AccountException(AccountError.UserNotFound);
        return principal;
    }
}
