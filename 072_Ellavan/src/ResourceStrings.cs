using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class ResourceStrings
{
	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(ResourceStrings.resourceManager, null))
		{
			ResourceStrings.resourceManager = new ResourceManager(ResourceStringLoader.GetString(1030561527), typeof(ResourceStrings).Assembly);
		}
		return ResourceStrings.resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return ResourceStrings.resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo value)
	{
		ResourceStrings.resourceCulture = value;
	}

	internal static string GetLocalizedString01()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561484), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString02()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561502), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString03()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561450), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString04()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561423), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString05()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561391), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString06()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561399), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString07()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561766), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString08()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561607), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString09()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030561552), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString10()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030559845), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString11()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560238), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString12()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560185), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString13()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560129), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString14()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560123), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString15()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560086), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString16()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560059), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString17()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560023), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString18()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560455), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString19()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560445), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString20()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560411), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString21()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560373), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString22()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560303), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString23()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560258), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString24()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560716), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString25()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560676), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString26()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560648), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString27()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560619), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString28()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560585), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString29()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560595), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString30()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560565), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString31()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030560541), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString32()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579400), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString33()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579382), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString34()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579328), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString35()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579298), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString36()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579277), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString37()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579229), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString38()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579683), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString39()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579662), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString40()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579675), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString41()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030557578), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString42()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579625), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString43()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579635), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString44()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579611), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString45()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579553), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString46()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579523), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString47()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579496), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString48()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579470), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString49()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579474), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString50()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579962), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString51()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579909), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString52()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579920), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString53()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579897), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString54()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579846), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString55()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579820), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString56()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579789), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString57()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579757), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString58()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579761), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString59()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579729), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString60()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030580215), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString61()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030580190), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString62()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030580128), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString63()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030580103), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString64()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030580117), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString65()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030580088), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString66()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030580058), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString67()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030580028), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString68()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030579997), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString69()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578406), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString70()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578417), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString71()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578392), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString72()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578366), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString73()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578308), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString74()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578282), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString75()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578251), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString76()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578216), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString77()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578186), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString78()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578668), ResourceStrings.resourceCulture);
	}

	internal static string GetLocalizedString79()
	{
		return ResourceStrings.GetResourceManager().GetString(ResourceStringLoader.GetString(1030578680), ResourceStrings.resourceCulture);
	}

	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;
}
