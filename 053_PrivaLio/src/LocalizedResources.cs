using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedResources
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(StringLookup.hg(284444160), typeof(LocalizedResources).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string ResourceText001()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444661), resourceCulture);
    }

    internal static Icon ResourceIcon()
    {
        return (Icon)GetResourceManager().GetObject(StringLookup.hg(284444652), resourceCulture);
    }

    internal static Bitmap ResourceBitmap1()
    {
        return (Bitmap)GetResourceManager().GetObject(StringLookup.hg(284444642), resourceCulture);
    }

    internal static Bitmap ResourceBitmap2()
    {
        return (Bitmap)GetResourceManager().GetObject(StringLookup.hg(284444627), resourceCulture);
    }

    internal static string ResourceText002()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444608), resourceCulture);
    }

    internal static string ResourceText003()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444577), resourceCulture);
    }

    internal static string ResourceText004()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444541), resourceCulture);
    }

    internal static string ResourceText005()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444510), resourceCulture);
    }

    internal static string ResourceText006()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444473), resourceCulture);
    }

    internal static string ResourceText007()
    {
        return GetResourceManager().GetString(StringLookup.hg(284444441), resourceCulture);
    }

    internal static string ResourceText008()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449022), resourceCulture);
    }

    internal static string ResourceText009()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448991), resourceCulture);
    }

    internal static string ResourceText010()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448962), resourceCulture);
    }

    internal static string ResourceText011()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448925), resourceCulture);
    }

    internal static string ResourceText012()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448903), resourceCulture);
    }

    internal static string ResourceText013()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448875), resourceCulture);
    }

    internal static string ResourceText014()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448850), resourceCulture);
    }

    internal static string ResourceText015()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448826), resourceCulture);
    }

    internal static string ResourceText016()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448797), resourceCulture);
    }

    internal static string ResourceText017()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449275), resourceCulture);
    }

    internal static string ResourceText018()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449251), resourceCulture);
    }

    internal static string ResourceText019()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449214), resourceCulture);
    }

    internal static string ResourceText020()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449182), resourceCulture);
    }

    internal static string ResourceText021()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449159), resourceCulture);
    }

    internal static string ResourceText022()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449135), resourceCulture);
    }

    internal static string ResourceText023()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449107), resourceCulture);
    }

    internal static string ResourceText024()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449083), resourceCulture);
    }

    internal static string ResourceText025()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449056), resourceCulture);
    }

    internal static string ResourceText026()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449535), resourceCulture);
    }

    internal static string ResourceText027()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449486), resourceCulture);
    }

    internal static string ResourceText028()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449456), resourceCulture);
    }

    internal static string ResourceText029()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449422), resourceCulture);
    }

    internal static string ResourceText030()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449391), resourceCulture);
    }

    internal static string ResourceText031()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449344), resourceCulture);
    }

    internal static string ResourceText032()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449311), resourceCulture);
    }

    internal static string ResourceText033()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449774), resourceCulture);
    }

    internal static string ResourceText034()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449735), resourceCulture);
    }

    internal static string ResourceText035()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449680), resourceCulture);
    }

    internal static string ResourceText036()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449651), resourceCulture);
    }

    internal static string ResourceText037()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449608), resourceCulture);
    }

    internal static string ResourceText038()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449574), resourceCulture);
    }

    internal static string ResourceText039()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449536), resourceCulture);
    }

    internal static string ResourceText040()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450013), resourceCulture);
    }

    internal static string ResourceText041()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449977), resourceCulture);
    }

    internal static string ResourceText042()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449953), resourceCulture);
    }

    internal static string ResourceText043()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449934), resourceCulture);
    }

    internal static string ResourceText044()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449889), resourceCulture);
    }

    internal static string ResourceText045()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449850), resourceCulture);
    }

    internal static string ResourceText046()
    {
        return GetResourceManager().GetString(StringLookup.hg(284449806), resourceCulture);
    }

    internal static string ResourceText047()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450272), resourceCulture);
    }

    internal static string ResourceText048()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450234), resourceCulture);
    }

    internal static string ResourceText049()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450190), resourceCulture);
    }

    internal static string ResourceText050()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450145), resourceCulture);
    }

    internal static string ResourceText051()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450115), resourceCulture);
    }

    internal static string ResourceText052()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450084), resourceCulture);
    }

    internal static string ResourceText053()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450052), resourceCulture);
    }

    internal static string ResourceText054()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450531), resourceCulture);
    }

    internal static string ResourceText055()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450493), resourceCulture);
    }

    internal static string ResourceText056()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450465), resourceCulture);
    }

    internal static string ResourceText057()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450428), resourceCulture);
    }

    internal static string ResourceText058()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450398), resourceCulture);
    }

    internal static string ResourceText059()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450355), resourceCulture);
    }

    internal static string ResourceText060()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450322), resourceCulture);
    }

    internal static string ResourceText061()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450800), resourceCulture);
    }

    internal static string ResourceText062()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450778), resourceCulture);
    }

    internal static string ResourceText063()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450753), resourceCulture);
    }

    internal static string ResourceText064()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450736), resourceCulture);
    }

    internal static string ResourceText065()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450713), resourceCulture);
    }

    internal static string ResourceText066()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450688), resourceCulture);
    }

    internal static string ResourceText067()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450671), resourceCulture);
    }

    internal static string ResourceText068()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450646), resourceCulture);
    }

    internal static string ResourceText069()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450621), resourceCulture);
    }

    internal static string ResourceText070()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450600), resourceCulture);
    }

    internal static string ResourceText071()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450583), resourceCulture);
    }

    internal static string ResourceText072()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446961), resourceCulture);
    }

    internal static string ResourceText073()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446913), resourceCulture);
    }

    internal static string ResourceText074()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446889), resourceCulture);
    }

    internal static string ResourceText075()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446863), resourceCulture);
    }

    internal static string ResourceText076()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446821), resourceCulture);
    }

    internal static string ResourceText077()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446793), resourceCulture);
    }

    internal static string ResourceText078()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446762), resourceCulture);
    }

    internal static string ResourceText079()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446721), resourceCulture);
    }

    internal static string ResourceText080()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447206), resourceCulture);
    }

    internal static string ResourceText081()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447166), resourceCulture);
    }

    internal static string ResourceText082()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447133), resourceCulture);
    }

    internal static string ResourceText083()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447107), resourceCulture);
    }

    internal static string ResourceText084()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447046), resourceCulture);
    }

    internal static string ResourceText085()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447017), resourceCulture);
    }

    internal static string ResourceText086()
    {
        return GetResourceManager().GetString(StringLookup.hg(284446998), resourceCulture);
    }

    internal static string ResourceText087()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447473), resourceCulture);
    }

    internal static string ResourceText088()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447445), resourceCulture);
    }

    internal static string ResourceText089()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447415), resourceCulture);
    }

    internal static string ResourceText090()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447378), resourceCulture);
    }

    internal static string ResourceText091()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447348), resourceCulture);
    }

    internal static string ResourceText092()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447331), resourceCulture);
    }

    internal static string ResourceText093()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447304), resourceCulture);
    }

    internal static string ResourceText094()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447276), resourceCulture);
    }

    internal static string ResourceText095()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447247), resourceCulture);
    }

    internal static string ResourceText096()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447705), resourceCulture);
    }

    internal static string ResourceText097()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447660), resourceCulture);
    }

    internal static string ResourceText098()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447628), resourceCulture);
    }

    internal static string ResourceText099()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447596), resourceCulture);
    }

    internal static string ResourceText100()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447563), resourceCulture);
    }

    internal static string ResourceText101()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447521), resourceCulture);
    }

    internal static string ResourceText102()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447502), resourceCulture);
    }

    internal static string ResourceText103()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447981), resourceCulture);
    }

    internal static string ResourceText104()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447951), resourceCulture);
    }

    internal static string ResourceText105()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447920), resourceCulture);
    }

    internal static string ResourceText106()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447894), resourceCulture);
    }

    internal static string ResourceText107()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447860), resourceCulture);
    }

    internal static string ResourceText108()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447830), resourceCulture);
    }

    internal static string ResourceText109()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447797), resourceCulture);
    }

    internal static string ResourceText110()
    {
        return GetResourceManager().GetString(StringLookup.hg(284447770), resourceCulture);
    }

    internal static string ResourceText111()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448237), resourceCulture);
    }

    internal static string ResourceText112()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448193), resourceCulture);
    }

    internal static string ResourceText113()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448153), resourceCulture);
    }

    internal static string ResourceText114()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448114), resourceCulture);
    }

    internal static string ResourceText115()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448073), resourceCulture);
    }

    internal static string ResourceText116()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448029), resourceCulture);
    }

    internal static string ResourceText117()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448002), resourceCulture);
    }

    internal static string ResourceText118()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448473), resourceCulture);
    }

    internal static string ResourceText119()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448451), resourceCulture);
    }

    internal static string ResourceText120()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448424), resourceCulture);
    }

    internal static string ResourceText121()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448399), resourceCulture);
    }

    internal static string ResourceText122()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448362), resourceCulture);
    }

    internal static string ResourceText123()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448325), resourceCulture);
    }

    internal static string ResourceText124()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448295), resourceCulture);
    }

    internal static string ResourceText125()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448766), resourceCulture);
    }

    internal static string ResourceText126()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448734), resourceCulture);
    }

    internal static string ResourceText127()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448696), resourceCulture);
    }

    internal static string ResourceText128()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448666), resourceCulture);
    }

    internal static string ResourceText129()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448627), resourceCulture);
    }

    internal static string ResourceText130()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448604), resourceCulture);
    }

    internal static string ResourceText131()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448577), resourceCulture);
    }

    internal static string ResourceText132()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448545), resourceCulture);
    }

    internal static string ResourceText133()
    {
        return GetResourceManager().GetString(StringLookup.hg(284448517), resourceCulture);
    }

    internal static string ResourceText134()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453092), resourceCulture);
    }

    internal static string ResourceText135()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453074), resourceCulture);
    }

    internal static string ResourceText136()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453055), resourceCulture);
    }

    internal static string ResourceText137()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453032), resourceCulture);
    }

    internal static string ResourceText138()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453006), resourceCulture);
    }

    internal static string ResourceText139()
    {
        return GetResourceManager().GetString(StringLookup.hg(284452971), resourceCulture);
    }

    internal static string ResourceText140()
    {
        return GetResourceManager().GetString(StringLookup.hg(284452937), resourceCulture);
    }

    internal static string ResourceText141()
    {
        return GetResourceManager().GetString(StringLookup.hg(284452906), resourceCulture);
    }

    internal static string ResourceText142()
    {
        return GetResourceManager().GetString(StringLookup.hg(284452870), resourceCulture);
    }

    internal static string ResourceText143()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453337), resourceCulture);
    }

    internal static string ResourceText144()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453311), resourceCulture);
    }

    internal static string ResourceText145()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453281), resourceCulture);
    }

    internal static string ResourceText146()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453249), resourceCulture);
    }

    internal static string ResourceText147()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453216), resourceCulture);
    }

    internal static string ResourceText148()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453189), resourceCulture);
    }

    internal static string ResourceText149()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453162), resourceCulture);
    }

    internal static string ResourceText150()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453129), resourceCulture);
    }

    internal static string ResourceText151()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453620), resourceCulture);
    }

    internal static string ResourceText152()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453602), resourceCulture);
    }

    internal static string ResourceText153()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453572), resourceCulture);
    }

    internal static string ResourceText154()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453551), resourceCulture);
    }

    internal static string ResourceText155()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453524), resourceCulture);
    }

    internal static string ResourceText156()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453495), resourceCulture);
    }

    internal static string ResourceText157()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453463), resourceCulture);
    }

    internal static string ResourceText158()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453434), resourceCulture);
    }

    internal static string ResourceText159()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453406), resourceCulture);
    }

    internal static string ResourceText160()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453885), resourceCulture);
    }

    internal static string ResourceText161()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453855), resourceCulture);
    }

    internal static string ResourceText162()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453826), resourceCulture);
    }

    internal static string ResourceText163()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453792), resourceCulture);
    }

    internal static string ResourceText164()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453764), resourceCulture);
    }

    internal static string ResourceText165()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453736), resourceCulture);
    }

    internal static string ResourceText166()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453700), resourceCulture);
    }

    internal static string ResourceText167()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453670), resourceCulture);
    }

    internal static string ResourceText168()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453641), resourceCulture);
    }

    internal static string ResourceText169()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454120), resourceCulture);
    }

    internal static string ResourceText170()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454074), resourceCulture);
    }

    internal static string ResourceText171()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454042), resourceCulture);
    }

    internal static string ResourceText172()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454012), resourceCulture);
    }

    internal static string ResourceText173()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453985), resourceCulture);
    }

    internal static string ResourceText174()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453964), resourceCulture);
    }

    internal static string ResourceText175()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453947), resourceCulture);
    }

    internal static string ResourceText176()
    {
        return GetResourceManager().GetString(StringLookup.hg(284453913), resourceCulture);
    }

    internal static string ResourceText177()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454397), resourceCulture);
    }

    internal static string ResourceText178()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454374), resourceCulture);
    }

    internal static string ResourceText179()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454345), resourceCulture);
    }

    internal static string ResourceText180()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454313), resourceCulture);
    }

    internal static string ResourceText181()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454291), resourceCulture);
    }

    internal static string ResourceText182()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454260), resourceCulture);
    }

    internal static string ResourceText183()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454234), resourceCulture);
    }

    internal static string ResourceText184()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454201), resourceCulture);
    }

    internal static string ResourceText185()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454178), resourceCulture);
    }

    internal static string ResourceText186()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454150), resourceCulture);
    }

    internal static string ResourceText187()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454630), resourceCulture);
    }

    internal static string ResourceText188()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454593), resourceCulture);
    }

    internal static string ResourceText189()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454572), resourceCulture);
    }

    internal static string ResourceText190()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454539), resourceCulture);
    }

    internal static string ResourceText191()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454501), resourceCulture);
    }

    internal static string ResourceText192()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454462), resourceCulture);
    }

    internal static string ResourceText193()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454427), resourceCulture);
    }

    internal static string ResourceText194()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454899), resourceCulture);
    }

    internal static string ResourceText195()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454857), resourceCulture);
    }

    internal static string ResourceText196()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454813), resourceCulture);
    }

    internal static string ResourceText197()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454770), resourceCulture);
    }

    internal static string ResourceText198()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454728), resourceCulture);
    }

    internal static string ResourceText199()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454706), resourceCulture);
    }

    internal static string ResourceText200()
    {
        return GetResourceManager().GetString(StringLookup.hg(284454677), resourceCulture);
    }

    internal static string ResourceText201()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451071), resourceCulture);
    }

    internal static string ResourceText202()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451039), resourceCulture);
    }

    internal static string ResourceText203()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451006), resourceCulture);
    }

    internal static string ResourceText204()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450968), resourceCulture);
    }

    internal static string ResourceText205()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450928), resourceCulture);
    }

    internal static string ResourceText206()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450907), resourceCulture);
    }

    internal static string ResourceText207()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450887), resourceCulture);
    }

    internal static string ResourceText208()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450867), resourceCulture);
    }

    internal static string ResourceText209()
    {
        return GetResourceManager().GetString(StringLookup.hg(284450831), resourceCulture);
    }

    internal static string ResourceText210()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451305), resourceCulture);
    }

    internal static string ResourceText211()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451284), resourceCulture);
    }

    internal static string ResourceText212()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451258), resourceCulture);
    }

    internal static string ResourceText213()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451233), resourceCulture);
    }

    internal static string ResourceText214()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451207), resourceCulture);
    }

    internal static string ResourceText215()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451174), resourceCulture);
    }

    internal static string ResourceText216()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451151), resourceCulture);
    }

    internal static string ResourceText217()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451110), resourceCulture);
    }

    internal static string ResourceText218()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451073), resourceCulture);
    }

    internal static string ResourceText219()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451541), resourceCulture);
    }

    internal static Bitmap ResourceBitmap3()
    {
        return (Bitmap)GetResourceManager().GetObject(StringLookup.hg(284451491), resourceCulture);
    }

    internal static Bitmap ResourceBitmap4()
    {
        return (Bitmap)GetResourceManager().GetObject(StringLookup.hg(284451472), resourceCulture);
    }

    internal static string ResourceText220()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451458), resourceCulture);
    }

    internal static string ResourceText221()
    {
        return GetResourceManager().GetString(StringLookup.hg(284451428), resourceCulture);
    }
}
