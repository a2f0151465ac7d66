namespace Ellavan.UAVR.ServerLib.EventLog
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
                    resourceMan = new ResourceManager("Ellavan.UAVR.ServerLib.EventLog.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string FormatLogError => ResourceManager.GetString("FormatLogError", Culture);

        internal static string WriteToEventLogError => ResourceManager.GetString("WriteToEventLogError", Culture);
    }
}
