/*
 * Treats a user name containing '@' as UPN form and assigns the first two parts returned by
 * InternalParse to UserName and Domain.
 */
using System.Linq;

namespace EllaVan.CommonHelper
{
    public class UpnUserNameParser : UserNameParser
    {
        private static readonly char Delimiter = '@';

        public static bool HasUpnFormat(string userName)
        {
            return userName.Contains(Delimiter);
        }

        protected override void OnParse(string userName)
        {
            var str = InternalParse(userName);

            UserName = str[0];
            Domain = str[1];
        }
    }
}
