/*
 * Picks the UPN parser when the name contains '@', and the Nt4UserNameParser for every other name.
 */
namespace EllaVan.CommonHelper
{
    public static class UserNameParserFactory
    {
        public static UserNameParser GetUserNameParser(string userName)
        {
            if (UpnUserNameParser.HasUpnFormat(userName))
                return new UpnUserNameParser();

            return new Nt4UserNameParser();
        }
    }
}
