/*
 * Turns a list of user records into report rows. The users are sorted with IUTUserComparer, the
 * header list from the column template goes to the builder, and then each user becomes one row of
 * strings built by walking the template's body columns in order. Each column token loses its first
 * and last character before it is matched. A few names get computed text: display name, account
 * age, days since last logon and out-of-office text. Any other name is looked up in the user's
 * Props dictionary. Disabled users with no out-of-report text are left out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using Ellavan.IUT.Library.ADInactUserTracker;

namespace Ellavan.IUT.Library
{
    public static class ReportDirector
    {
        /// <summary>
        /// The caller's ArrayList is sorted in place, so its order changes. BuildHeader is called
        /// once, before any BuildRow call, and each kept user then gives exactly one BuildRow call
        /// with one value per body column.
        /// </summary>
        public static void Construct(ReportBuilder builder, ArrayList users, PrivaLio.ADInactUserTracker.CustomMailReportIUT columns)
        {
            SUserInfo user = new SUserInfo();
            // One list is reused for every row and cleared at the start of each user, so each
            // BuildRow call receives the same list instance holding only the current user's
            // values.
            var rowValues = new List<string>(columns.ParseColumnsBody);

            users.Sort(new IUTUserComparer());

            builder.BuildHeader(columns.ParseColumnsHeader);

            foreach (SUserInfo userobj in users)
            {
                user = userobj;
                // A user is skipped only when both conditions hold. Enabled users are always
                // reported, and disabled users still appear if they have out-of-report text.
                if (!user.Enabled && string.IsNullOrEmpty(user.userOutReportInfo))
                    continue;
                rowValues.Clear();
                // Each token is trimmed by one character at each end, so a token written as
                // "%name%" is matched as "name". A token shorter than two characters makes
                // Substring throw.
                foreach (string columnName in columns.ParseColumnsBody.Select(x => x.Substring(1, x.Length - 2)))
                {
                    switch (columnName)
                    {
                        case ConstNames.NAME:
                            rowValues.Add(GetFirstLast(user));
                            break;
                        case ConstNames.ACC_CREATION_TIME:
                            rowValues.Add(GetCreationTime(user));
                            break;
                        case ConstNames.ACC_LOGON_TIME:
                            rowValues.Add(GetLastLogonTime(user));
                            break;
                        case ConstNames.OOOMESSAGE:
                            rowValues.Add(OutOfOfficeMessage(user));
                            break;
                        // Any column without special handling is read from Props by its trimmed
                        // name and becomes an empty cell if the key is absent.
                        default:
                            rowValues.Add(GetValue(user, columnName));
                            break;
                    }
                }
                builder.BuildRow(rowValues);
            }
        }

        /// <summary>
        /// A last-logon value of 0 is shown as the never-logged-on text; any other value becomes a
        /// day count followed by the days-ago suffix.
        /// </summary>
        private static string GetLastLogonTime(SUserInfo x)
        {
            if (x.nlastLogon == 0L)
                return GlobalLang.NeverLogon;
            else
                return CInactiveAccFinder.GetDaysInActive(x.nlastLogon) + Globals.DaysAgo;
        }
        private static string GetCreationTime(SUserInfo x)
        {
            SUserInfo info = x;
            return CInactiveAccFinder.GetDaysCreationTime(info.whenCreated) + Globals.DaysAgo;
        }
        /// <summary>
        /// Null or empty out-of-report text is shown as the not-applicable text instead of a blank
        /// cell.
        /// </summary>
        private static string OutOfOfficeMessage(SUserInfo x)
        {
            SUserInfo info = x;
            if (string.IsNullOrEmpty(info.userOutReportInfo))
            
                return GlobalLang.NotApplicable;
            
            return x.userOutReportInfo;
        }

        private static string GetValue(SUserInfo x, string columnName)
        {
            SUserInfo info = x;
            if (info.Props.ContainsKey(columnName))
                return info.Props[columnName].ToString();
            else
                return string.Empty;
        }
         
        /// <summary>
        /// The "name" property is used as the display name; if it is missing or its text is empty,
        /// the not-applicable text is returned.
        /// </summary>
        private static string GetFirstLast(SUserInfo x)
        {
            string displayName = string.Empty;
            if (x.Props.ContainsKey("name")) 
                displayName = x.Props["name"].ToString();
            if (string.IsNullOrEmpty(displayName))
                displayName = GlobalLang.NotApplicable;
            return displayName;
        }
    }
}
