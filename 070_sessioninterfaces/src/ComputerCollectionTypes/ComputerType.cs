using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// Which computers of an AD container or site are taken.
    /// </summary>
    [Flags]
    public enum ComputerType
    {
        AD_WORKSTATION = 1,
        AD_SERVER = 2,
        AD_DC = 4
    }

    public static class ComputerTypeHelper
    {
        public static bool IsSet(this ComputerType type, ComputerType flag)
        {
            return (type & flag) == flag;
        }

        /// <summary>
        /// The kinds that are set, as text; empty when none is set.
        /// </summary>
        public static string GetString(ComputerType type)
        {
            return type == 0 ? string.Empty : type.ToString();
        }
    }

    /// <summary>
    /// Looks computers up in Active Directory.
    /// </summary>
    public static class ComputerDirectory
    {
        /// <summary>
        /// The domain controllers of an AD site; a site has no other computers of its own.
        /// </summary>
        public static List<string> GetComputerNames(string siteName, ComputerType type)
        {
            List<string> result = new List<string>();
            if (!type.IsSet(ComputerType.AD_DC))
                return result;
            using (ActiveDirectorySite site = ActiveDirectorySite.FindByName(new DirectoryContext(DirectoryContextType.Forest), siteName))
            {
                foreach (DirectoryServer server in site.Servers)
                    result.Add(server.Name);
            }
            return result;
        }
    }
}
