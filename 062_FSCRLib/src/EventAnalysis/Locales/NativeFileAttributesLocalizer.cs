/*
 * Flag localizer for LocalizableNativeFileAttributes values, using strings from the
 * NativeAttributes resources.
 */
using FSCRLib.Properties;

namespace FSCRLib.EventAnalysis.Locales
{
    class NativeFileAttributesLocalizer : FlagEnumLocalizer
    {
        public NativeFileAttributesLocalizer()
        {
            LocalizableType = typeof(LocalizableNativeFileAttributes);
            ResManager = FileResources.NativeAttributes.ResourceManager; 
        }        
    }
}
