using System.Resources;

namespace PrivaLio
{
    /// <summary>
    /// Reads the texts of locStrings.resx.
    /// </summary>
    internal static class locStrings
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PrivaLio.locStrings", typeof(locStrings).Assembly);

        internal static string Database_DABASE_NOT_EXISTS
        {
            get { return resourceManager.GetString("Database_DABASE_NOT_EXISTS"); }
        }

        internal static string Database_INSTALL_PROC_FAIL
        {
            get { return resourceManager.GetString("Database_INSTALL_PROC_FAIL"); }
        }
    }
}
