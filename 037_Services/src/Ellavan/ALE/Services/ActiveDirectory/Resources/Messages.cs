using System.Globalization;
using System.Resources;

namespace Ellavan.ALE.Services.ActiveDirectory.Resources
{
    /// <summary>
    /// Texts of the forest's warnings and errors, from Messages.resx beside this file.
    /// </summary>
    internal static class Messages
    {
        private static ResourceManager resourceMan;

        private static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Ellavan.ALE.Services.ActiveDirectory.Resources.Messages", typeof(Messages).Assembly));

        internal static string This_is_a_second_local_computer =>
            ResourceManager.GetString("This_is_a_second_local_computer", CultureInfo.CurrentUICulture);

        internal static string NoticeCurrentIPPleaseReportToEllavan =>
            ResourceManager.GetString("NoticeCurrentIPPleaseReportToEllavan", CultureInfo.CurrentUICulture);
    }
}
