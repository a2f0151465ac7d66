[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class Messages
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if ((resourceMan == null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.Vma.ChangeProcessing.Texts", typeof(Messages).Assembly);
            resourceMan = temp;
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

    internal static string GetExceptionFormat()
    {
        return GetResourceManager().GetString("ProcessAcNodeChangesTask_ErrorMessage_AlertFormat", resourceCulture);
    }

    internal static string GetWarningMessage()
    {
        return GetResourceManager().GetString("CompositeAcNodeChangesTask_GlobalError_Event", resourceCulture);
    }

    internal static string GetErrorMessage()
    {
        return GetResourceManager().GetString("ProcessAcNodesChangesTask_ErrorMessage_TimeNotChangedAlert", resourceCulture);
    }

    internal static string GetStatusMessage()
    {
        return GetResourceManager().GetString("CollectAcNodeClientAccessFailedTask_ImpossibleAccess", resourceCulture);
    }
}
