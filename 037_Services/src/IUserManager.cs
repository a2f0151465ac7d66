using System;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Security;

/// <summary>
/// Domain accounts: the current credentials, look-ups, sign-in checks and impersonation.
/// </summary>
public interface IUserManager
{
    Credentials GetCurrentCredentials();

    User GetDomainUser(ActiveDirectoryContext domain, UserName userName);

    IDisposable Impersonate(Credentials userCredentials);

    Credentials Authentificate(string userDomain, UserName userName, string password);

    object GetUserEntry(User user, Credentials userCredentials, out IDisposable disposable);
}

public static class UserManagerExtensions
{
    /// <summary>
    /// Gives null, which a using block accepts, when the credentials are the current user's own.
    /// </summary>
    public static IDisposable ImpersonateIfNotCurrent(this IUserManager userManager, Credentials credentials)
    {
        return credentials.User.IsCurrent ? null : userManager.Impersonate(credentials);
    }
}
