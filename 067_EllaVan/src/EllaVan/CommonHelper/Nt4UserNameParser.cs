/*
 * Splits an NT4-style name into domain and user name, passing UPN-form names through whole with no
 * domain.
 */
namespace EllaVan.CommonHelper
{
    public class Nt4UserNameParser : UserNameParser
    {
        private static readonly char _domainUserSeparator = '\\';

        protected override void OnParse(string userName)
        {
            if (UpnUserNameParser.HasUpnFormat(userName))
            {
                Domain = null;
                UserName = userName;

                return;
            }

            // Index 0 of the split becomes the domain and index 1 the user name.
            var splitted = InternalParse(userName);

            UserName = splitted[1];
            Domain = splitted[0];
        }
    }
}
