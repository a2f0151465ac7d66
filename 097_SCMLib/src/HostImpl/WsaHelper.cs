using System;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Names shared by the host's plan storages.
    /// </summary>
    internal static class WsaHelper
    {
        /// <summary>The storage id of data whose plan is no longer known.</summary>
        public static readonly string UnknownPlanId = Guid.Empty.ToString();

        /// <summary>Appends a name to a folder path.</summary>
        public static string Combine(this string path, string name)
        {
            return Funcs.Combine(path, name);
        }
    }
}
