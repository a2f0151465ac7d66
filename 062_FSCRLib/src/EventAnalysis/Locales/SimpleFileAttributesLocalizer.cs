/*
 * Flag localizer for LocalizableSimpleFileAttributes values, using strings from the
 * SimpleAttributes resources.
 */
using FSCRLib.Properties;


namespace FSCRLib.EventAnalysis.Locales
{
    class SimpleFileAttributesLocalizer : FlagEnumLocalizer
    {
        public SimpleFileAttributesLocalizer()
        {
            LocalizableType = typeof(LocalizableSimpleFileAttributes);
            ResManager = FileResources.SimpleAttributes.ResourceManager;
        }        
    }
}
