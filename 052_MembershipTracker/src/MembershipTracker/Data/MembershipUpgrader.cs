/*
 * Answers TryUpgrade by opening a SqliteMembershipStore on the new database file and asking
 * whether it holds a record matching the old file.
 */
using System;
using MembershipTracker.Legacy;
using System.Diagnostics;

namespace MembershipTracker.Data
{
    public static class MembershipUpgrader
    {
        public static bool TryUpgrade(string oldDBFile, string newDBFile)
        {
            SqliteMembershipStore settingUpgradingTracker = null;
            bool result = false;
            try
            {
                settingUpgradingTracker = new SqliteMembershipStore(newDBFile);
                result = settingUpgradingTracker.HasMatchingRecord(oldDBFile);
            }
            catch (Exception err)
            {
                // Any failure, including one thrown by the constructor, is traced and becomes
                // false instead of propagating.
                Trace.TraceInformation("Exception on upgrading: " + err.ToString());
                result = false;
            }
            finally
            {
                // The store is disposed on every path, and the null check covers a constructor
                // that threw before assignment.
                if (settingUpgradingTracker != null)
                    settingUpgradingTracker.Dispose();
            }
            return result;
        }
    }
}
