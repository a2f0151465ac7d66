using System.Reflection;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

/// <summary>
/// A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings {

    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    /// Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if ((resourceMan == null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.ALE.Infrastructure.Resources", typeof(ResourceStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    /// Overrides the current thread's CurrentUICulture property for all
    /// resource lookups using this strongly typed resource class.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string GetDefaultMessage() {
        return GetResourceManager().GetString("OracleMemberObjectCollectionName", resourceCulture);
    }
    
    internal static string GetErrorMessage() {
        return GetResourceManager().GetString("OracleChangePrivelegeName", resourceCulture);
    }
    
    internal static string GetWarningMessage() {
        return GetResourceManager().GetString("OracleChangeRoleName", resourceCulture);
    }
    
    internal static string GetInfoMessage() {
        return GetResourceManager().GetString("OracleChangeRefObjRolesName", resourceCulture);
    }
    
    internal static string GetPromptMessage() {
        return GetResourceManager().GetString("EventLog_CantWriteFormat", resourceCulture);
    }

    internal static string GetTitleMessage() {
        return GetResourceManager().GetString("EventLog_Startup", resourceCulture);
    }

    internal static string GetLabelText() {
        return GetResourceManager().GetString("EventLog_Name", resourceCulture);
    }

    internal static string GetCaptionText() {
        return GetResourceManager().GetString("LocalLog_OverwriteException", resourceCulture);
    }

    internal static string GetHeaderText() {
        return GetResourceManager().GetString("LocalLog_DefaultAppName", resourceCulture);
    }

    internal static string GetFooterText() {
        return GetResourceManager().GetString("FooterText", resourceCulture);
    }

    internal static string GetDetailText() {
        return GetResourceManager().GetString("DetailText", resourceCulture);
    }
}
