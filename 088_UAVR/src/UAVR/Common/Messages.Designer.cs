namespace UAVR.Common
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Messages.resx.
    /// </summary>
    internal class Messages
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("UAVR.Common.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Error_CantReadInstalledProductList => ResourceManager.GetString("Error_CantReadInstalledProductList", Culture);

        internal static string Error_CantReadRegistryKey => ResourceManager.GetString("Error_CantReadRegistryKey", Culture);

        internal static string Error_CantReadX32Apps => ResourceManager.GetString("Error_CantReadX32Apps", Culture);
    }
}
