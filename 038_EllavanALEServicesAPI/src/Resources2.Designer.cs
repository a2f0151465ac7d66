using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Resources2
{
    private static ResourceManager _resourceManager;
    private static CultureInfo _resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (_resourceManager == null)
        {
            _resourceManager = new ResourceManager("Ellavan.ALE.Services.API.Properties.Resources", typeof(Resources2).Assembly);
        }

        return _resourceManager;
    }

    /// <summary>
    /// Format: {0} the items read, {1} the computer.
    /// </summary>
    internal static string GetText1()
    {
        return GetResourceManager().GetString("UserSessionRequiredFormat", _resourceCulture);
    }
}
