[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class Resources2
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if ((resourceMan == null))
        {
            resourceMan = new global::System.Resources.ResourceManager("Ellavan.ALE.Examiners.Properties.Resources", typeof(Resources2).Assembly);
        }
        return resourceMan;
    }

    internal static global::System.Globalization.CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(global::System.Globalization.CultureInfo value)
    {
        resourceCulture = value;
    }

    internal static string GetLogonMessage()
    {
        return GetResourceManager().GetString("Examine_TS_Session_Detail", resourceCulture);
    }

    internal static string GetTitle()
    {
        return GetResourceManager().GetString("TitleInformation", resourceCulture);
    }
}
