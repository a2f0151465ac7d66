using System.Resources;

namespace PrivaLio.TaskScheduler
{
    /// <summary>
    /// Reads the texts of TranslationString.resx.
    /// </summary>
    internal static class TranslationString
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PrivaLio.TaskScheduler.TranslationString", typeof(TranslationString).Assembly);

        internal static string AT_ScheduledTask_is_not_defined
        {
            get { return resourceManager.GetString("AT_ScheduledTask_is_not_defined"); }
        }
    }
}
