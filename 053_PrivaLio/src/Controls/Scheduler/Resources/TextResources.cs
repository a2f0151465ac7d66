using System.Resources;

namespace PrivaLio.Controls.Scheduler.Resources
{
    /// <summary>
    /// Reads the texts of TextResources.resx.
    /// </summary>
    internal static class TextResources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PrivaLio.Controls.Scheduler.Resources.TextResources", typeof(TextResources).Assembly);

        internal static string ErrIncorrectDateNum
        {
            get { return resourceManager.GetString("ErrIncorrectDateNum"); }
        }

        internal static string MonthlyStringTemplate
        {
            get { return resourceManager.GetString("MonthlyStringTemplate"); }
        }

        internal static string MonthsDelimiter
        {
            get { return resourceManager.GetString("MonthsDelimiter"); }
        }
    }
}
