[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceText
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if ((global::ResourceText.resourceMan == null))
        {
            global::ResourceText.resourceMan = new global::System.Resources.ResourceManager(((string)(global::StringTable.GetString(950894736))), typeof(ResourceText).Assembly);
        }
        return global::ResourceText.resourceMan;
    }

    internal static global::System.Globalization.CultureInfo GetResourceCulture()
    {
        return global::ResourceText.resourceCulture;
    }

    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value)
    {
        global::ResourceText.resourceCulture = value;
    }

    internal static string GetText1()
    {
        return GetResourceManager().GetString(global::StringTable.GetString(950894796), resourceCulture);
    }
    internal static string GetText2()
    {
        return GetResourceManager().GetString(global::StringTable.GetString(950894822), resourceCulture);
    }
    internal static string GetText3()
    {
        return GetResourceManager().GetString(global::StringTable.GetString(950894596), resourceCulture);
    }
    internal static string GetText4()
    {
        return GetResourceManager().GetString(global::StringTable.GetString(950894622), resourceCulture);
    }
}
