/*
 * Flag localizer for LocalizableFileRights values, using strings from the AccessRights resources.
 */
using System.Security;
using System.Security.AccessControl;

using FSCRLib.Properties;

using EllaVan.Parsers;
using Ellavan.Utils;

namespace FSCRLib.EventAnalysis.Locales
{
    class FileRightsLocalizer : FlagEnumLocalizer
    {
        public FileRightsLocalizer()
        {
            LocalizableType = typeof(LocalizableFileRights);
            ResManager = FileResources.AccessRights.ResourceManager;
        }
    }
}
