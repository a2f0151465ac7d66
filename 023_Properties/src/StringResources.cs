using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class StringResources
{
	internal static ResourceManager GetResourceManager()
	{
		bool flag = StringResources.resourceManager == null;
		if (flag)
		{
			ResourceManager manager = new ResourceManager(ResourceText.ay(-1208711183), typeof(StringResources).Assembly);
			StringResources.resourceManager = manager;
		}
		return StringResources.resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return StringResources.resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo culture)
	{
		StringResources.resourceCulture = culture;
	}

	internal static string GetText01()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208711172), StringResources.resourceCulture);
	}

	internal static string GetText02()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712171), StringResources.resourceCulture);
	}

	internal static string GetText03()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712183), StringResources.resourceCulture);
	}

	internal static string GetText04()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712073), StringResources.resourceCulture);
	}

	internal static string GetText05()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712014), StringResources.resourceCulture);
	}

	internal static string GetText06()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208711966), StringResources.resourceCulture);
	}

	internal static string GetText07()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208711888), StringResources.resourceCulture);
	}

	internal static string GetText08()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208711898), StringResources.resourceCulture);
	}

	internal static Bitmap GetImage()
	{
		object @object = StringResources.GetResourceManager().GetObject(ResourceText.ay(-1208711845), StringResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static string GetText10()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208711867), StringResources.resourceCulture);
	}

	internal static string GetText11()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208711776), StringResources.resourceCulture);
	}

	internal static string GetText12()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208711708), StringResources.resourceCulture);
	}

	internal static string GetText13()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712678), StringResources.resourceCulture);
	}

	internal static string GetText14()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712651), StringResources.resourceCulture);
	}

	internal static string GetText15()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712619), StringResources.resourceCulture);
	}

	internal static string GetText16()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712585), StringResources.resourceCulture);
	}

	internal static string GetText17()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712559), StringResources.resourceCulture);
	}

	internal static string GetText18()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712524), StringResources.resourceCulture);
	}

	internal static string GetText19()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712535), StringResources.resourceCulture);
	}

	internal static string GetText20()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712482), StringResources.resourceCulture);
	}

	internal static string GetText21()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712480), StringResources.resourceCulture);
	}

	internal static string GetText22()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712418), StringResources.resourceCulture);
	}

	internal static string GetText23()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712413), StringResources.resourceCulture);
	}

	internal static string GetText24()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712374), StringResources.resourceCulture);
	}

	internal static string GetText25()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712322), StringResources.resourceCulture);
	}

	internal static string GetText26()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712292), StringResources.resourceCulture);
	}

	internal static string GetText27()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712288), StringResources.resourceCulture);
	}

	internal static string GetText28()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712230), StringResources.resourceCulture);
	}

	internal static string GetText29()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712223), StringResources.resourceCulture);
	}

	internal static string GetText30()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713187), StringResources.resourceCulture);
	}

	internal static string GetText31()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713165), StringResources.resourceCulture);
	}

	internal static string GetText32()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713134), StringResources.resourceCulture);
	}

	internal static string GetText33()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713143), StringResources.resourceCulture);
	}

	internal static string GetText34()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713090), StringResources.resourceCulture);
	}

	internal static string GetText35()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713066), StringResources.resourceCulture);
	}

	internal static string GetText36()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713077), StringResources.resourceCulture);
	}

	internal static string GetText37()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713056), StringResources.resourceCulture);
	}

	internal static string GetText38()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713004), StringResources.resourceCulture);
	}

	internal static string GetText39()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208713017), StringResources.resourceCulture);
	}

	internal static string GetText40()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712986), StringResources.resourceCulture);
	}

	internal static string GetText41()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712930), StringResources.resourceCulture);
	}

	internal static string GetText42()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712908), StringResources.resourceCulture);
	}

	internal static string GetText43()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712916), StringResources.resourceCulture);
	}

	internal static string GetText44()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712884), StringResources.resourceCulture);
	}

	internal static string GetText45()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712860), StringResources.resourceCulture);
	}

	internal static string GetText46()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712808), StringResources.resourceCulture);
	}

	internal static string GetText47()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712817), StringResources.resourceCulture);
	}

	internal static string GetText48()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712788), StringResources.resourceCulture);
	}

	internal static string GetText49()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712762), StringResources.resourceCulture);
	}

	internal static string GetText50()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208712731), StringResources.resourceCulture);
	}

	internal static string GetText51()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705531), StringResources.resourceCulture);
	}

	internal static string GetText52()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705503), StringResources.resourceCulture);
	}

	internal static string GetText53()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705446), StringResources.resourceCulture);
	}

	internal static string GetText54()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705419), StringResources.resourceCulture);
	}

	internal static string GetText55()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705389), StringResources.resourceCulture);
	}

	internal static string GetText56()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705396), StringResources.resourceCulture);
	}

	internal static string GetText57()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705346), StringResources.resourceCulture);
	}

	internal static string GetText58()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705313), StringResources.resourceCulture);
	}

	internal static string GetText59()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705281), StringResources.resourceCulture);
	}

	internal static string GetText60()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705253), StringResources.resourceCulture);
	}

	internal static string GetText61()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705225), StringResources.resourceCulture);
	}

	internal static string GetText62()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705200), StringResources.resourceCulture);
	}

	internal static string GetText63()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705206), StringResources.resourceCulture);
	}

	internal static string GetText64()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705176), StringResources.resourceCulture);
	}

	internal static string GetText65()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705146), StringResources.resourceCulture);
	}

	internal static string GetText66()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705115), StringResources.resourceCulture);
	}

	internal static string GetText67()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705061), StringResources.resourceCulture);
	}

	internal static string GetText68()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705034), StringResources.resourceCulture);
	}

	internal static string GetText69()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208706032), StringResources.resourceCulture);
	}

	internal static string GetText70()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208706038), StringResources.resourceCulture);
	}

	internal static string GetText71()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208706011), StringResources.resourceCulture);
	}

	internal static string GetText72()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705979), StringResources.resourceCulture);
	}

	internal static string GetText73()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705946), StringResources.resourceCulture);
	}

	internal static string GetText74()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705920), StringResources.resourceCulture);
	}

	internal static string GetText75()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705888), StringResources.resourceCulture);
	}

	internal static string GetText76()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705835), StringResources.resourceCulture);
	}

	internal static string GetText77()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705843), StringResources.resourceCulture);
	}

	internal static string GetText78()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705823), StringResources.resourceCulture);
	}

	internal static string GetText79()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705787), StringResources.resourceCulture);
	}

	internal static string GetText80()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705753), StringResources.resourceCulture);
	}

	internal static string GetText81()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705723), StringResources.resourceCulture);
	}

	internal static string GetText82()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705666), StringResources.resourceCulture);
	}

	internal static string GetText83()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705639), StringResources.resourceCulture);
	}

	internal static string GetText84()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705608), StringResources.resourceCulture);
	}

	internal static string GetText85()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705578), StringResources.resourceCulture);
	}

	internal static string GetText86()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705587), StringResources.resourceCulture);
	}

	internal static string GetText87()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208705557), StringResources.resourceCulture);
	}

	internal static string GetText88()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208706530), StringResources.resourceCulture);
	}

	internal static string GetText89()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208706466), StringResources.resourceCulture);
	}

	internal static string GetText90()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208706447), StringResources.resourceCulture);
	}

	internal static string GetText91()
	{
		return StringResources.GetResourceManager().GetString(ResourceText.ay(-1208706452), StringResources.resourceCulture);
	}

	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;
}
