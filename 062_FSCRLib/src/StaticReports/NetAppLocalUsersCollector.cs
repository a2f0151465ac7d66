using System.Linq;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using System.Security.Principal;
using static FSCRLib.ServerAnalysis.ServerHelper;
using FSCRLib;
using static FSCRLib.ShareAnalysis.NetApiWrapper;
using FSCRLib.ShareAnalysis;

namespace FSCRLib.StaticReports
{
    partial class NetAppLocalUsersCollector : LocalUsersCollector
    {
        /// <summary>
        /// Returns the domain users RID without querying, so every user is given that group as its
        /// primary group.
        /// </summary>
        protected override int GetUserPrimaryGroup(string server, string userName)
        {
            //Takes too long for NetApp to get this value - setting default as standard user
            return 513;
        }

        //NetApp hangs on back to back calls from LocalUsersCollector when enumerating large user sets.
        //As a work around we can use the following logic that leverages NetQueryDisplayInformation and less NetUserGetInfo level calls.

        protected override void EnumerateLocalUsers(string server, AccountTable accountTable)
        {
            // Uses the display-information listing instead of the base enumeration to make fewer
            // per-user calls.
            EnumerateLocalUsers2(server, accountTable);
        }
    }
}
