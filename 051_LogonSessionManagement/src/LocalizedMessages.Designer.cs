using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedMessages
{
  private static ResourceManager resourceMan;
  private static CultureInfo resourceCulture;

  internal static ResourceManager GetResourceManager()
  {
    if (object.ReferenceEquals((object) LocalizedMessages.resourceMan, (object) null))
      LocalizedMessages.resourceMan = new ResourceManager(StringTable.lo(342294077), typeof (LocalizedMessages).Assembly);
    return LocalizedMessages.resourceMan;
  }

  internal static CultureInfo GetResourceCulture()
  {
    return LocalizedMessages.resourceCulture;
  }

  internal static void SetResourceCulture(CultureInfo value)
  {
    LocalizedMessages.resourceCulture = value;
  }

  internal static string GetErrorMessage()
  {
    return LocalizedMessages.GetResourceManager().GetString(StringTable.lo(342294066), LocalizedMessages.resourceCulture);
  }

  internal static string GetWarningMessage()
  {
    return LocalizedMessages.GetResourceManager().GetString(StringTable.lo(342294037), LocalizedMessages.resourceCulture);
  }
}
