/*
 * Signals groups that could not be found. The exception carries the source addresses and the
 * source SIDs as string arrays in Data, stored under the two key constants.
 */
using System;

namespace MembershipTracker.Data.Exceptions
{
    [Serializable]
    public class GroupNotFoundException : Exception
    {
        public const string SourceSidsKey = "TOKEN_GROUPS_SOURCE_SIDS";
        public const string SourceAdressesKey = "SOURCE_ADRESSES";

        public GroupNotFoundException(string[] sourceAddresses, string[] sourceSids)
        {
            Data[SourceAdressesKey] = sourceAddresses;
            Data[SourceSidsKey] = sourceSids;
        }
    }
}
