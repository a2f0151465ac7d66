/*
 * Signals users that could not be found. The exception stores the source addresses and the user
 * names as string arrays in Data, under the two key constants.
 */
using System;

namespace MembershipTracker.Data.Exceptions
{
    [Serializable]
    public class UsersNotFoundException : Exception
    {
        public const string UserNamesKey = "USER_NAMES";
        public const string SourceAdressesKey = "SOURCE_ADRESSES";

        public UsersNotFoundException(string[] sourceAddresses, string[] userNames)
        {
            Data[SourceAdressesKey] = sourceAddresses;
            Data[UserNamesKey] = userNames;
        }
    }
}
