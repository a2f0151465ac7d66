using System.Resources;

namespace PrivaLio
{
    /// <summary>
    /// Reads the texts of MessageResources.resx.
    /// </summary>
    internal static class MessageResources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PrivaLio.MessageResources", typeof(MessageResources).Assembly);

        internal static string GetResourceText1()
        {
            return resourceManager.GetString("GetResourceText1");
        }

        internal static string GetResourceText2()
        {
            return resourceManager.GetString("GetResourceText2");
        }

        internal static string GetResourceText3()
        {
            return resourceManager.GetString("GetResourceText3");
        }

        internal static string GetResourceText4()
        {
            return resourceManager.GetString("GetResourceText4");
        }

        internal static string GetResourceText5()
        {
            return resourceManager.GetString("GetResourceText5");
        }
    }
}
