/*
 * Single-value localizer for LocalizableClientSideCaching values, using strings from the
 * ClientSideCaching share resources.
 */
using FSCRLib.Properties;

namespace FSCRLib.EventAnalysis.Locales
{
    class ShareCachingLocalizer : EnumLocalizer
    {
        public ShareCachingLocalizer()
        {
            LocalizableType = typeof(LocalizableClientSideCaching);
            ResManager = FileShareResources.ClientSideCaching.ResourceManager;
        }
    }
}
