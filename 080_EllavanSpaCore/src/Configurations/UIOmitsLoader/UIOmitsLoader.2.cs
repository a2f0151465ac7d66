using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;

namespace Ellavan.Spa.Core.Configurations.UIOmitsLoader
{
    /// <summary>
    /// The rule list and its switch are named by the omit type: the exclude list for excluded
    /// (and SharePoint auditing) omits, the include list for included ones.
    /// </summary>
    internal partial class UIOmitsLoader
    {
        private void InitNodeNames()
        {
            if (_omitType == OmitType.Include)
            {
                _uiOmitNodeName = OmitNodeNames.IncludeOmitNodeNames.IncludeListNodeName;
                _disabledNodeName = OmitNodeNames.IncludeOmitNodeNames.UseIncludeAttributeName;
            }
            else
            {
                _uiOmitNodeName = OmitNodeNames.ExcludeOmitNodeNames.ExcludeListNodeName;
                _disabledNodeName = OmitNodeNames.ExcludeOmitNodeNames.UseExcludeAttributeName;
            }
            _typeNotSet = false;
        }
    }
}
