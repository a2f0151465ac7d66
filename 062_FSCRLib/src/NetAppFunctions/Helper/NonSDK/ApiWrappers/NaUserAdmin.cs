/*
 * Looks up a user's information and checks it against a list of required capabilities, returning
 * the ones the user lacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class NaUserAdmin : BaseWrapper
    {
        public NaUserInfo GetUserInfo(String userName)
        {
            UserInfoMessage msg = new UserInfoMessage(userName);
            ResultMessage result = this.Connection.WriteRequest(msg);
            UserInfoResultMessage ui_result = new UserInfoResultMessage(userName, result);
            return ui_result.UserInfo;
        }

        /// <summary>
        /// An empty result means every required capability is granted. A null requiredCaps throws
        /// before any request is sent.
        /// </summary>
        public ICollection<String> CheckUserCapabilities(string userName, ICollection<string> requiredCaps)
        {
            if (requiredCaps == null)
            {
                throw new ArgumentNullException("requiredCaps");
            }
            NaUserInfo userInfo = GetUserInfo(userName);
            List<string> testList = new List<string>(requiredCaps);
            Dictionary<string, int> allowed = new Dictionary<String, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var cap in userInfo.AllowedCapabilities)
            {
                allowed[cap] = 0;
            }
            foreach (var reqcap in requiredCaps)
            {
                foreach (var allowedCap in userInfo.AllowedCapabilities)
                {
                    // A required capability is granted by a case-insensitive exact match, or by an
                    // allowed entry ending in a star whose prefix it starts with. For example,
                    // allowed api-* covers api-volume-list, and a bare * covers everything because
                    // its prefix is empty.
                    if (StringComparer.OrdinalIgnoreCase.Equals(reqcap, allowedCap) || 
                        allowedCap.EndsWith("*", true, CultureInfo.CurrentCulture) && reqcap.StartsWith(allowedCap.TrimEnd('*'), true, CultureInfo.CurrentCulture))
                    {
                        // Removes one occurrence per pass of the outer loop, so each duplicate in
                        // requiredCaps is removed in its own pass.
                        testList.Remove(reqcap);
                        break;
                    }
                }
            }
            return testList;
        }
    }
}
