using System.Security.Principal;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Services;

internal static class EnvironmentExtensions
{
    /// <summary>
    /// The account this process runs as, marked current, with no password.
    /// </summary>
    public static Credentials GetCurrentCredentials(this IEnvironment environment)
    {
        var user = new User(environment.DomainName, environment.UserName, null, WindowsIdentity.GetCurrent().User ?? User.NobodySid)
        {
            IsCurrent = true
        };
        return new Credentials(user, string.Empty);
    }
}
