/// <summary>
///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed partial class LocalizedResources {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringLookup.fi(2068685962), typeof(LocalizedResources).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Возвращает культуру, используемую для всех обращений к ресурсу с помощью этого класса.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    ///   Задаёт культуру, используемую для всех обращений к ресурсу с помощью этого класса.
    /// </summary>
    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    /// <summary>
    ///   Ищет локализованный ресурс типа System.Drawing.Icon.
    /// </summary>
    internal static System.Drawing.Icon GetIcon() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068686001), resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
    
    internal static string GetText1() {
        return GetResourceManager().GetString(StringLookup.fi(2068685988), resourceCulture);
    }
    
    internal static System.Drawing.Bitmap GetImage1() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068686034), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static string GetText2() {
        return GetResourceManager().GetString(StringLookup.fi(2068686027), resourceCulture);
    }
    
    internal static System.Drawing.Bitmap GetImage2() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068680840), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static System.Drawing.Bitmap GetImage3() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068686062), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static string GetText3() {
        return GetResourceManager().GetString(StringLookup.fi(2068685848), resourceCulture);
    }
    
    internal static string GetText4() {
        return GetResourceManager().GetString(StringLookup.fi(2068685886), resourceCulture);
    }
    
    internal static System.Drawing.Bitmap GetImage4() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068685890), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static System.Drawing.Bitmap GetImage5() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068685927), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static string GetText5() {
        return GetResourceManager().GetString(StringLookup.fi(2068686234), resourceCulture);
    }
    
    internal static string GetText6() {
        return GetResourceManager().GetString(StringLookup.fi(2068686260), resourceCulture);
    }
    
    internal static System.Drawing.Bitmap GetImage6() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068686244), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static string GetText7() {
        return GetResourceManager().GetString(StringLookup.fi(2068686251), resourceCulture);
    }
    
    internal static System.Drawing.Bitmap GetImage7() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068686277), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static System.Drawing.Bitmap GetImage8() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068686321), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static System.Drawing.Bitmap GetImage9() {
        object obj = GetResourceManager().GetObject(StringLookup.fi(2068686111), resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    internal static string GetText8() {
        return GetResourceManager().GetString(StringLookup.fi(2068686135), resourceCulture);
    }
    
    internal static string GetText9() {
        return GetResourceManager().GetString(StringLookup.fi(2068686122), resourceCulture);
    }
    
    internal static string GetText10() {
        return GetResourceManager().GetString(StringLookup.fi(2068686173), resourceCulture);
    }
    
    internal static string GetText11() {
        return GetResourceManager().GetString(StringLookup.fi(2068686196), resourceCulture);
    }
    
    internal static string GetText12() {
        return GetResourceManager().GetString(StringLookup.fi(2068686487), resourceCulture);
    }
    
    internal static string GetText13() {
        return GetResourceManager().GetString(StringLookup.fi(2068686467), resourceCulture);
    }
    
    internal static string GetText14() {
        return GetResourceManager().GetString(StringLookup.fi(2068686514), resourceCulture);
    }
    
    internal static string GetText15() {
        return GetResourceManager().GetString(StringLookup.fi(2068686507), resourceCulture);
    }
    
    internal static string GetText16() {
        return GetResourceManager().GetString(StringLookup.fi(2068686583), resourceCulture);
    }
    
    internal static string GetText17() {
        return GetResourceManager().GetString(StringLookup.fi(2068686572), resourceCulture);
    }
    
    internal static string GetText18() {
        return GetResourceManager().GetString(StringLookup.fi(2068686351), resourceCulture);
    }
    
    internal static string GetText19() {
        return GetResourceManager().GetString(StringLookup.fi(2068686418), resourceCulture);
    }
    
    internal static string GetText20() {
        return GetResourceManager().GetString(StringLookup.fi(2068686457), resourceCulture);
    }
    
    internal static string GetText21() {
        return GetResourceManager().GetString(StringLookup.fi(2068686781), resourceCulture);
    }
    
    internal static string GetText22() {
        return GetResourceManager().GetString(StringLookup.fi(2068686833), resourceCulture);
    }
    
    internal static string GetText23() {
        return GetResourceManager().GetString(StringLookup.fi(2068686602), resourceCulture);
    }
    
    internal static string GetText24() {
        return GetResourceManager().GetString(StringLookup.fi(2068686663), resourceCulture);
    }
    
    internal static string GetText25() {
        return GetResourceManager().GetString(StringLookup.fi(2068684944), resourceCulture);
    }
    
    internal static string GetText26() {
        return GetResourceManager().GetString(StringLookup.fi(2068684973), resourceCulture);
    }
    
    internal static string GetText27() {
        return GetResourceManager().GetString(StringLookup.fi(2068685055), resourceCulture);
    }
    
    internal static string GetText28() {
        return GetResourceManager().GetString(StringLookup.fi(2068684807), resourceCulture);
    }
    
    internal static string GetText29() {
        return GetResourceManager().GetString(StringLookup.fi(2068684847), resourceCulture);
    }
    
    internal static string GetText30() {
        return GetResourceManager().GetString(StringLookup.fi(2068684867), resourceCulture);
    }
    
    internal static string GetText31() {
        return GetResourceManager().GetString(StringLookup.fi(2068684907), resourceCulture);
    }
    
    internal static string GetText32() {
        return GetResourceManager().GetString(StringLookup.fi(2068685246), resourceCulture);
    }
    
    internal static string GetText33() {
        return GetResourceManager().GetString(StringLookup.fi(2068685275), resourceCulture);
    }
    
    internal static string GetText34() {
        return GetResourceManager().GetString(StringLookup.fi(2068685078), resourceCulture);
    }
    
    internal static string GetText35() {
        return GetResourceManager().GetString(StringLookup.fi(2068685114), resourceCulture);
    }
    
    internal static string GetText36() {
        return GetResourceManager().GetString(StringLookup.fi(2068685134), resourceCulture);
    }
    
    internal static string GetText37() {
        return GetResourceManager().GetString(StringLookup.fi(2068685181), resourceCulture);
    }
    
    internal static string GetText38() {
        return GetResourceManager().GetString(StringLookup.fi(2068685460), resourceCulture);
    }
    
    internal static string GetText39() {
        return GetResourceManager().GetString(StringLookup.fi(2068685455), resourceCulture);
    }
    
    internal static string GetText40() {
        return GetResourceManager().GetString(StringLookup.fi(2068685482), resourceCulture);
    }
    
    internal static string GetText41() {
        return GetResourceManager().GetString(StringLookup.fi(2068685514), resourceCulture);
    }
    
    internal static string GetText42() {
        return GetResourceManager().GetString(StringLookup.fi(2068685547), resourceCulture);
    }
    
    internal static string GetText43() {
        return GetResourceManager().GetString(StringLookup.fi(2068685327), resourceCulture);
    }
    
    internal static string GetText44() {
        return GetResourceManager().GetString(StringLookup.fi(2068685348), resourceCulture);
    }
    
    internal static string GetText45() {
        return GetResourceManager().GetString(StringLookup.fi(2068685395), resourceCulture);
    }
    
    internal static string GetText46() {
        return GetResourceManager().GetString(StringLookup.fi(2068685430), resourceCulture);
    }
    
    internal static string GetText47() {
        return GetResourceManager().GetString(StringLookup.fi(2068685418), resourceCulture);
    }
    
    internal static string GetText48() {
        return GetResourceManager().GetString(StringLookup.fi(2068685700), resourceCulture);
    }
    
    internal static string GetText49() {
        return GetResourceManager().GetString(StringLookup.fi(2068685732), resourceCulture);
    }
    
    internal static string GetText50() {
        return GetResourceManager().GetString(StringLookup.fi(2068685787), resourceCulture);
    }
    
    internal static string GetText51() {
        return GetResourceManager().GetString(StringLookup.fi(2068685810), resourceCulture);
    }
    
    internal static string GetText52() {
        return GetResourceManager().GetString(StringLookup.fi(2068685803), resourceCulture);
    }
    
    internal static string GetText53() {
        return GetResourceManager().GetString(StringLookup.fi(2068685583), resourceCulture);
    }
    
    internal static string GetText54() {
        return GetResourceManager().GetString(StringLookup.fi(2068685613), resourceCulture);
    }
    
    internal static string GetText55() {
        return GetResourceManager().GetString(StringLookup.fi(2068685646), resourceCulture);
    }
    
    internal static string GetText56() {
        return GetResourceManager().GetString(StringLookup.fi(2068685672), resourceCulture);
    }
    
    internal static string GetText57() {
        return GetResourceManager().GetString(StringLookup.fi(2068692099), resourceCulture);
    }
    
    internal static string GetText58() {
        return GetResourceManager().GetString(StringLookup.fi(2068692154), resourceCulture);
    }
    
    internal static string GetText59() {
        return GetResourceManager().GetString(StringLookup.fi(2068692188), resourceCulture);
    }
    
    internal static string GetText60() {
        return GetResourceManager().GetString(StringLookup.fi(2068692208), resourceCulture);
    }
    
    internal static string GetText61() {
        return GetResourceManager().GetString(StringLookup.fi(2068691996), resourceCulture);
    }
    
    internal static string GetText62() {
        return GetResourceManager().GetString(StringLookup.fi(2068692018), resourceCulture);
    }
    
    internal static string GetText63() {
        return GetResourceManager().GetString(StringLookup.fi(2068692051), resourceCulture);
    }
    
    internal static string GetText64() {
        return GetResourceManager().GetString(StringLookup.fi(2068692086), resourceCulture);
    }
    
    internal static string GetText65() {
        return GetResourceManager().GetString(StringLookup.fi(2068692073), resourceCulture);
    }
    
    internal static string GetText66() {
        return GetResourceManager().GetString(StringLookup.fi(2068692400), resourceCulture);
    }
    
    internal static string GetText67() {
        return GetResourceManager().GetString(StringLookup.fi(2068692436), resourceCulture);
    }
    
    internal static string GetText68() {
        return GetResourceManager().GetString(StringLookup.fi(2068692430), resourceCulture);
    }
    
    internal static string GetText69() {
        return GetResourceManager().GetString(StringLookup.fi(2068692449), resourceCulture);
    }
    
    internal static string GetText70() {
        return GetResourceManager().GetString(StringLookup.fi(2068692228), resourceCulture);
    }
    
    internal static string GetText71() {
        return GetResourceManager().GetString(StringLookup.fi(2068692286), resourceCulture);
    }
    
    internal static string GetText72() {
        return GetResourceManager().GetString(StringLookup.fi(2068692265), resourceCulture);
    }
    
    internal static string GetText73() {
        return GetResourceManager().GetString(StringLookup.fi(2068692290), resourceCulture);
    }
    
    internal static string GetText74() {
        return GetResourceManager().GetString(StringLookup.fi(2068692331), resourceCulture);
    }
    
    internal static string GetText75() {
        return GetResourceManager().GetString(StringLookup.fi(2068692669), resourceCulture);
    }
    
    internal static string GetText76() {
        return GetResourceManager().GetString(StringLookup.fi(2068692677), resourceCulture);
    }
    
    internal static string GetText77() {
        return GetResourceManager().GetString(StringLookup.fi(2068692708), resourceCulture);
    }
    
    internal static string GetText78() {
        return GetResourceManager().GetString(StringLookup.fi(2068692493), resourceCulture);
    }
    
    internal static string GetText79() {
        return GetResourceManager().GetString(StringLookup.fi(2068692568), resourceCulture);
    }
    
    internal static string GetText80() {
        return GetResourceManager().GetString(StringLookup.fi(2068692576), resourceCulture);
    }
    
    internal static string GetText81() {
        return GetResourceManager().GetString(StringLookup.fi(2068692879), resourceCulture);
    }
    
    internal static string GetText82() {
        return GetResourceManager().GetString(StringLookup.fi(2068692948), resourceCulture);
    }
    
    internal static string GetText83() {
        return GetResourceManager().GetString(StringLookup.fi(2068692979), resourceCulture);
    }
    
    internal static string GetText84() {
        return GetResourceManager().GetString(StringLookup.fi(2068692971), resourceCulture);
    }
    
    internal static string GetText85() {
        return GetResourceManager().GetString(StringLookup.fi(2068692751), resourceCulture);
    }
    
    internal static string GetText86() {
        return GetResourceManager().GetString(StringLookup.fi(2068692777), resourceCulture);
    }
    
    internal static string GetText87() {
        return GetResourceManager().GetString(StringLookup.fi(2068692852), resourceCulture);
    }
    
    internal static string GetText88() {
        return GetResourceManager().GetString(StringLookup.fi(2068691094), resourceCulture);
    }
    
    internal static string GetText89() {
        return GetResourceManager().GetString(StringLookup.fi(2068691075), resourceCulture);
    }
    
    internal static string GetText90() {
        return GetResourceManager().GetString(StringLookup.fi(2068691131), resourceCulture);
    }
    
    internal static string GetText91() {
        return GetResourceManager().GetString(StringLookup.fi(2068691138), resourceCulture);
    }
    
    internal static string GetText92() {
        return GetResourceManager().GetString(StringLookup.fi(2068691174), resourceCulture);
    }
    
    internal static string GetText93() {
        return GetResourceManager().GetString(StringLookup.fi(2068690949), resourceCulture);
    }
    
    internal static string GetText94() {
        return GetResourceManager().GetString(StringLookup.fi(2068691000), resourceCulture);
    }
    
    internal static string GetText95() {
        return GetResourceManager().GetString(StringLookup.fi(2068691009), resourceCulture);
    }
    
    internal static string GetText96() {
        return GetResourceManager().GetString(StringLookup.fi(2068691040), resourceCulture);
    }
    
    internal static string GetText97() {
        return GetResourceManager().GetString(StringLookup.fi(2068691353), resourceCulture);
    }
    
    internal static string GetText98() {
        return GetResourceManager().GetString(StringLookup.fi(2068691385), resourceCulture);
    }
    
    internal static string GetText99() {
        return GetResourceManager().GetString(StringLookup.fi(2068691417), resourceCulture);
    }
    
    internal static string GetText100() {
        return GetResourceManager().GetString(StringLookup.fi(2068691449), resourceCulture);
    }
    
    internal static string GetText101() {
        return GetResourceManager().GetString(StringLookup.fi(2068691202), resourceCulture);
    }
    
    internal static string GetText102() {
        return GetResourceManager().GetString(StringLookup.fi(2068691239), resourceCulture);
    }
    
    internal static string GetText103() {
        return GetResourceManager().GetString(StringLookup.fi(2068691269), resourceCulture);
    }
    
    internal static string GetText104() {
        return GetResourceManager().GetString(StringLookup.fi(2068691323), resourceCulture);
    }
    
    internal static string GetText105() {
        return GetResourceManager().GetString(StringLookup.fi(2068691603), resourceCulture);
    }
    
    internal static string GetText106() {
        return GetResourceManager().GetString(StringLookup.fi(2068691595), resourceCulture);
    }
    
    internal static string GetText107() {
        return GetResourceManager().GetString(StringLookup.fi(2068691628), resourceCulture);
    }
    
    internal static string GetText108() {
        return GetResourceManager().GetString(StringLookup.fi(2068691655), resourceCulture);
    }
    
    internal static string GetText109() {
        return GetResourceManager().GetString(StringLookup.fi(2068691682), resourceCulture);
    }
    
    internal static string GetText110() {
        return GetResourceManager().GetString(StringLookup.fi(2068691457), resourceCulture);
    }
    
    internal static string GetText111() {
        return GetResourceManager().GetString(StringLookup.fi(2068691542), resourceCulture);
    }
    
    internal static string GetText112() {
        return GetResourceManager().GetString(StringLookup.fi(2068691574), resourceCulture);
    }
    
    internal static string GetText113() {
        return GetResourceManager().GetString(StringLookup.fi(2068691561), resourceCulture);
    }
    
    internal static string GetText114() {
        return GetResourceManager().GetString(StringLookup.fi(2068691895), resourceCulture);
    }
    
    internal static string GetText115() {
        return GetResourceManager().GetString(StringLookup.fi(2068691881), resourceCulture);
    }
    
    internal static string GetText116() {
        return GetResourceManager().GetString(StringLookup.fi(2068691954), resourceCulture);
    }
    
    internal static string GetText117() {
        return GetResourceManager().GetString(StringLookup.fi(2068691740), resourceCulture);
    }
    
    internal static string GetText118() {
        return GetResourceManager().GetString(StringLookup.fi(2068691773), resourceCulture);
    }
    
    internal static string GetText119() {
        return GetResourceManager().GetString(StringLookup.fi(2068691803), resourceCulture);
    }
    
    internal static string GetText120() {
        return GetResourceManager().GetString(StringLookup.fi(2068691834), resourceCulture);
    }
    
    internal static string GetText121() {
        return GetResourceManager().GetString(StringLookup.fi(2068690077), resourceCulture);
    }
    
    internal static string GetText122() {
        return GetResourceManager().GetString(StringLookup.fi(2068690104), resourceCulture);
    }
    
    internal static string GetText123() {
        return GetResourceManager().GetString(StringLookup.fi(2068690119), resourceCulture);
    }
    
    internal static string GetText124() {
        return GetResourceManager().GetString(StringLookup.fi(2068690153), resourceCulture);
    }
    
    internal static string GetText125() {
        return GetResourceManager().GetString(StringLookup.fi(2068689969), resourceCulture);
    }
    
    internal static string GetText126() {
        return GetResourceManager().GetString(StringLookup.fi(2068689990), resourceCulture);
    }
    
    internal static string GetText127() {
        return GetResourceManager().GetString(StringLookup.fi(2068690046), resourceCulture);
    }
    
    internal static string GetText128() {
        return GetResourceManager().GetString(StringLookup.fi(2068690323), resourceCulture);
    }
    
    internal static string GetText129() {
        return GetResourceManager().GetString(StringLookup.fi(2068690352), resourceCulture);
    }
    
    internal static string GetText130() {
        return GetResourceManager().GetString(StringLookup.fi(2068690385), resourceCulture);
    }
    
    internal static string GetText131() {
        return GetResourceManager().GetString(StringLookup.fi(2068690426), resourceCulture);
    }
    
    internal static string GetText132() {
        return GetResourceManager().GetString(StringLookup.fi(2068690205), resourceCulture);
    }
    
    internal static string GetText133() {
        return GetResourceManager().GetString(StringLookup.fi(2068690239), resourceCulture);
    }
    
    internal static string GetText134() {
        return GetResourceManager().GetString(StringLookup.fi(2068690269), resourceCulture);
    }
    
    internal static string GetText135() {
        return GetResourceManager().GetString(StringLookup.fi(2068690299), resourceCulture);
    }
    
    internal static string GetText136() {
        return GetResourceManager().GetString(StringLookup.fi(2068690584), resourceCulture);
    }
    
    internal static string GetText137() {
        return GetResourceManager().GetString(StringLookup.fi(2068690620), resourceCulture);
    }
    
    internal static string GetText138() {
        return GetResourceManager().GetString(StringLookup.fi(2068690640), resourceCulture);
    }
    
    internal static string GetText139() {
        return GetResourceManager().GetString(StringLookup.fi(2068690686), resourceCulture);
    }
    
    internal static string GetText140() {
        return GetResourceManager().GetString(StringLookup.fi(2068690450), resourceCulture);
    }
    
    internal static string GetText141() {
        return GetResourceManager().GetString(StringLookup.fi(2068690482), resourceCulture);
    }
    
    internal static string GetText142() {
        return GetResourceManager().GetString(StringLookup.fi(2068690526), resourceCulture);
    }
    
    internal static string GetText143() {
        return GetResourceManager().GetString(StringLookup.fi(2068690553), resourceCulture);
    }
    
    internal static string GetText144() {
        return GetResourceManager().GetString(StringLookup.fi(2068690847), resourceCulture);
    }
    
    internal static string GetText145() {
        return GetResourceManager().GetString(StringLookup.fi(2068690865), resourceCulture);
    }
    
    internal static string GetText146() {
        return GetResourceManager().GetString(StringLookup.fi(2068690910), resourceCulture);
    }
    
    internal static string GetText147() {
        return GetResourceManager().GetString(StringLookup.fi(2068690933), resourceCulture);
    }
    
    internal static string GetText148() {
        return GetResourceManager().GetString(StringLookup.fi(2068690708), resourceCulture);
    }
    
    internal static string GetText149() {
        return GetResourceManager().GetString(StringLookup.fi(2068690696), resourceCulture);
    }
    
    internal static string GetText150() {
        return GetResourceManager().GetString(StringLookup.fi(2068690722), resourceCulture);
    }
    
    internal static string GetText151() {
        return GetResourceManager().GetString(StringLookup.fi(2068690776), resourceCulture);
    }
    
    internal static string GetText152() {
        return GetResourceManager().GetString(StringLookup.fi(2068690805), resourceCulture);
    }
    
    internal static string GetText153() {
        return GetResourceManager().GetString(StringLookup.fi(2068689047), resourceCulture);
    }
    
    internal static string GetText154() {
        return GetResourceManager().GetString(StringLookup.fi(2068689076), resourceCulture);
    }
    
    internal static string GetText155() {
        return GetResourceManager().GetString(StringLookup.fi(2068689060), resourceCulture);
    }
    
    internal static string GetText156() {
        return GetResourceManager().GetString(StringLookup.fi(2068689119), resourceCulture);
    }
    
    internal static string GetText157() {
        return GetResourceManager().GetString(StringLookup.fi(2068689143), resourceCulture);
    }
    
    internal static string GetText158() {
        return GetResourceManager().GetString(StringLookup.fi(2068688901), resourceCulture);
    }
    
    internal static string GetText159() {
        return GetResourceManager().GetString(StringLookup.fi(2068688936), resourceCulture);
    }
    
    internal static string GetText160() {
        return GetResourceManager().GetString(StringLookup.fi(2068689023), resourceCulture);
    }
    
    internal static string GetText161() {
        return GetResourceManager().GetString(StringLookup.fi(2068689302), resourceCulture);
    }
    
    internal static string GetText162() {
        return GetResourceManager().GetString(StringLookup.fi(2068689294), resourceCulture);
    }
    
    internal static string GetText163() {
        return GetResourceManager().GetString(StringLookup.fi(2068689346), resourceCulture);
    }
    
    internal static string GetText164() {
        return GetResourceManager().GetString(StringLookup.fi(2068689387), resourceCulture);
    }
    
    internal static string GetText165() {
        return GetResourceManager().GetString(StringLookup.fi(2068689167), resourceCulture);
    }
    
    internal static string GetText166() {
        return GetResourceManager().GetString(StringLookup.fi(2068689194), resourceCulture);
    }
    
    internal static string GetText167() {
        return GetResourceManager().GetString(StringLookup.fi(2068689270), resourceCulture);
    }
    
    internal static string GetText168() {
        return GetResourceManager().GetString(StringLookup.fi(2068689555), resourceCulture);
    }
    
    internal static string GetText169() {
        return GetResourceManager().GetString(StringLookup.fi(2068689590), resourceCulture);
    }
    
    internal static string GetText170() {
        return GetResourceManager().GetString(StringLookup.fi(2068689618), resourceCulture);
    }
    
    internal static string GetText171() {
        return GetResourceManager().GetString(StringLookup.fi(2068689648), resourceCulture);
    }
    
    internal static string GetText172() {
        return GetResourceManager().GetString(StringLookup.fi(2068689641), resourceCulture);
    }
    
    internal static string GetText173() {
        return GetResourceManager().GetString(StringLookup.fi(2068689462), resourceCulture);
    }
    
    internal static string GetText174() {
        return GetResourceManager().GetString(StringLookup.fi(2068689449), resourceCulture);
    }
    
    internal static string GetText175() {
        return GetResourceManager().GetString(StringLookup.fi(2068689473), resourceCulture);
    }
    
    internal static string GetText176() {
        return GetResourceManager().GetString(StringLookup.fi(2068689529), resourceCulture);
    }
    
    internal static string GetText177() {
        return GetResourceManager().GetString(StringLookup.fi(2068689816), resourceCulture);
    }
    
    internal static string GetText178() {
        return GetResourceManager().GetString(StringLookup.fi(2068689851), resourceCulture);
    }
    
    internal static string GetText179() {
        return GetResourceManager().GetString(StringLookup.fi(2068689877), resourceCulture);
    }
    
    internal static string GetText180() {
        return GetResourceManager().GetString(StringLookup.fi(2068689865), resourceCulture);
    }
    
    internal static string GetText181() {
        return GetResourceManager().GetString(StringLookup.fi(2068689891), resourceCulture);
    }
    
    internal static string GetText182() {
        return GetResourceManager().GetString(StringLookup.fi(2068689677), resourceCulture);
    }
    
    internal static string GetText183() {
        return GetResourceManager().GetString(StringLookup.fi(2068689705), resourceCulture);
    }
    
    internal static string GetText184() {
        return GetResourceManager().GetString(StringLookup.fi(2068689737), resourceCulture);
    }
    
    internal static string GetText185() {
        return GetResourceManager().GetString(StringLookup.fi(2068696223), resourceCulture);
    }
    
    internal static string GetText186() {
        return GetResourceManager().GetString(StringLookup.fi(2068696251), resourceCulture);
    }
    
    internal static string GetText187() {
        return GetResourceManager().GetString(StringLookup.fi(2068696277), resourceCulture);
    }
    
    internal static string GetText188() {
        return GetResourceManager().GetString(StringLookup.fi(2068696268), resourceCulture);
    }
    
    internal static string GetText189() {
        return GetResourceManager().GetString(StringLookup.fi(2068696291), resourceCulture);
    }
    
    internal static string GetText190() {
        return GetResourceManager().GetString(StringLookup.fi(2068696089), resourceCulture);
    }
    
    internal static string GetText191() {
        return GetResourceManager().GetString(StringLookup.fi(2068696101), resourceCulture);
    }
    
    internal static string GetText192() {
        return GetResourceManager().GetString(StringLookup.fi(2068696155), resourceCulture);
    }
    
    internal static string GetText193() {
        return GetResourceManager().GetString(StringLookup.fi(2068696166), resourceCulture);
    }
    
    internal static string GetText194() {
        return GetResourceManager().GetString(StringLookup.fi(2068696462), resourceCulture);
    }
    
    internal static string GetText195() {
        return GetResourceManager().GetString(StringLookup.fi(2068696489), resourceCulture);
    }
    
    internal static string GetText196() {
        return GetResourceManager().GetString(StringLookup.fi(2068696525), resourceCulture);
    }
    
    internal static string GetText197() {
        return GetResourceManager().GetString(StringLookup.fi(2068696556), resourceCulture);
    }
    
    internal static string GetText198() {
        return GetResourceManager().GetString(StringLookup.fi(2068696331), resourceCulture);
    }
    
    internal static string GetText199() {
        return GetResourceManager().GetString(StringLookup.fi(2068696355), resourceCulture);
    }
    
    internal static string GetText200() {
        return GetResourceManager().GetString(StringLookup.fi(2068696385), resourceCulture);
    }
    
    internal static string GetText201() {
        return GetResourceManager().GetString(StringLookup.fi(2068696445), resourceCulture);
    }
    
    internal static string GetText202() {
        return GetResourceManager().GetString(StringLookup.fi(2068696721), resourceCulture);
    }
    
    internal static string GetText203() {
        return GetResourceManager().GetString(StringLookup.fi(2068696759), resourceCulture);
    }
    
    internal static string GetText204() {
        return GetResourceManager().GetString(StringLookup.fi(2068696737), resourceCulture);
    }
    
    internal static string GetText205() {
        return GetResourceManager().GetString(StringLookup.fi(2068696773), resourceCulture);
    }
    
    internal static string GetText206() {
        return GetResourceManager().GetString(StringLookup.fi(2068696819), resourceCulture);
    }
    
    internal static string GetText207() {
        return GetResourceManager().GetString(StringLookup.fi(2068696596), resourceCulture);
    }
    
    internal static string GetText208() {
        return GetResourceManager().GetString(StringLookup.fi(2068696628), resourceCulture);
    }
    
    internal static string GetText209() {
        return GetResourceManager().GetString(StringLookup.fi(2068696660), resourceCulture);
    }
    
    internal static string GetText210() {
        return GetResourceManager().GetString(StringLookup.fi(2068696653), resourceCulture);
    }
    
    internal static string GetText211() {
        return GetResourceManager().GetString(StringLookup.fi(2068696674), resourceCulture);
    }
    
    internal static string GetText212() {
        return GetResourceManager().GetString(StringLookup.fi(2068696984), resourceCulture);
    }
    
    internal static string GetText213() {
        return GetResourceManager().GetString(StringLookup.fi(2068697020), resourceCulture);
    }
    
    internal static string GetText214() {
        return GetResourceManager().GetString(StringLookup.fi(2068697040), resourceCulture);
    }
    
    internal static string GetText215() {
        return GetResourceManager().GetString(StringLookup.fi(2068697079), resourceCulture);
    }
    
    internal static string GetText216() {
        return GetResourceManager().GetString(StringLookup.fi(2068696851), resourceCulture);
    }
    
    internal static string GetText217() {
        return GetResourceManager().GetString(StringLookup.fi(2068696842), resourceCulture);
    }
    
    internal static string GetText218() {
        return GetResourceManager().GetString(StringLookup.fi(2068696878), resourceCulture);
    }
    
    internal static string GetText219() {
        return GetResourceManager().GetString(StringLookup.fi(2068696925), resourceCulture);
    }
    
    internal static string GetText220() {
        return GetResourceManager().GetString(StringLookup.fi(2068696934), resourceCulture);
    }
    
    internal static string GetText221() {
        return GetResourceManager().GetString(StringLookup.fi(2068695179), resourceCulture);
    }
    
    internal static string GetText222() {
        return GetResourceManager().GetString(StringLookup.fi(2068695253), resourceCulture);
    }
    
    internal static string GetText223() {
        return GetResourceManager().GetString(StringLookup.fi(2068695285), resourceCulture);
    }
    
    internal static string GetText224() {
        return GetResourceManager().GetString(StringLookup.fi(2068695056), resourceCulture);
    }
}
