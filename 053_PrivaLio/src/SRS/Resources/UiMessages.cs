using System.Resources;

namespace PrivaLio.SRS
{
    /// <summary>
    /// Reads the texts of UiMessages.resx.
    /// </summary>
    internal static class UiMessages
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PrivaLio.SRS.UiMessages", typeof(UiMessages).Assembly);

        internal static string xv()
        {
            return resourceManager.GetString("xv");
        }

        internal static string xw()
        {
            return resourceManager.GetString("xw");
        }
    }
}
