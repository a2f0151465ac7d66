using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// Строго типизированный класс ресурсов с административными сообщениями.
/// </summary>
[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
internal sealed class AdminMessages
{
    private static ResourceManager _resourceManager;
    private static CultureInfo _resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (_resourceManager == null)
        {
            _resourceManager = new ResourceManager("Ellavan.ALE.DomainModel.Properties.AdminMessages", typeof(AdminMessages).Assembly);
        }

        return _resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return _resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        _resourceCulture = culture;
    }

    internal static string GetPrimaryMessage()
    {
        return GetResourceManager().GetString("PrimaryMessage", _resourceCulture);
    }

    internal static string GetSecondaryMessage()
    {
        return GetResourceManager().GetString("SecondaryMessage", _resourceCulture);
    }

    internal static string GetTertiaryMessage()
    {
        return GetResourceManager().GetString("TertiaryMessage", _resourceCulture);
    }

    internal static string GetQuaternaryMessage()
    {
        return GetResourceManager().GetString("QuaternaryMessage", _resourceCulture);
    }

    internal static string GetQuinaryMessage()
    {
        return GetResourceManager().GetString("QuinaryMessage", _resourceCulture);
    }
}
