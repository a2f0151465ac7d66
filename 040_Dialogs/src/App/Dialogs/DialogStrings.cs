using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace App.Dialogs
{
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
  [DebuggerNonUserCode]
  public sealed class DialogStrings
  {
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    public static ResourceManager GetResourceManager()
    {
            if (resourceManager == null)
            {
                ResourceManager manager = new ResourceManager(b.au(964785347), typeof (DialogStrings).Assembly);
                resourceManager = manager;
            }
            return resourceManager;
    }

    public static CultureInfo GetCulture()
    {
      return resourceCulture;
    }

    public static void SetCulture(CultureInfo value)
    {
      resourceCulture = value;
    }

    public static string CaptionText => GetResourceManager().GetString(b.au(964785398), resourceCulture);

        public static string WarningMessageText => GetResourceManager().GetString(b.au(964785381), resourceCulture);

    public static string GetDialogText()
    {
      return GetResourceManager().GetString(b.au(964785296), resourceCulture);
    }

    public static string InfoMessageText => GetResourceManager().GetString(b.au(964785293), resourceCulture);
  }
}
