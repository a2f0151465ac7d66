/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings2 {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceStringLoader.GetString(1030580602), typeof(ResourceStrings2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    
    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string GetString001() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580559), resourceCulture);
    }
    
    internal static string GetString002() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580550), resourceCulture);
    }
    
    internal static string GetString003() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580519), resourceCulture);
    }
    
    internal static string GetString004() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580483), resourceCulture);
    }
    
    internal static string GetString005() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580960), resourceCulture);
    }
    
    internal static string GetString006() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580959), resourceCulture);
    }
    
    internal static string GetString007() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580927), resourceCulture);
    }
    
    internal static string GetString008() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580864), resourceCulture);
    }
    
    internal static string GetString009() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580833), resourceCulture);
    }
    
    internal static string GetString010() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580804), resourceCulture);
    }
    
    internal static string GetString011() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580771), resourceCulture);
    }
    
    internal static string GetString012() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030580743), resourceCulture);
    }
    
    internal static string GetString013() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581230), resourceCulture);
    }
    
    internal static string GetString014() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581238), resourceCulture);
    }
    
    internal static string GetString015() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581200), resourceCulture);
    }
    
    internal static string GetString016() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581131), resourceCulture);
    }
    
    internal static string GetString017() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581099), resourceCulture);
    }
    
    internal static string GetString018() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581108), resourceCulture);
    }
    
    internal static string GetString019() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581084), resourceCulture);
    }
    
    internal static string GetString020() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581024), resourceCulture);
    }
    
    internal static string GetString021() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581000), resourceCulture);
    }
    
    internal static string GetString022() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030581009), resourceCulture);
    }
    
    internal static string GetString023() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583503), resourceCulture);
    }
    
    internal static string GetString024() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583468), resourceCulture);
    }
    
    internal static string GetString025() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583432), resourceCulture);
    }
    
    internal static string GetString026() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583443), resourceCulture);
    }
    
    internal static string GetString027() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583394), resourceCulture);
    }
    
    internal static string GetString028() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583371), resourceCulture);
    }
    
    internal static string GetString029() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583378), resourceCulture);
    }
    
    internal static string GetString030() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583357), resourceCulture);
    }
    
    internal static string GetString031() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583300), resourceCulture);
    }
    
    internal static string GetString032() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583791), resourceCulture);
    }
    
    internal static string GetString033() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583802), resourceCulture);
    }
    
    internal static string GetString034() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583749), resourceCulture);
    }
    
    internal static string GetString035() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583715), resourceCulture);
    }
    
    internal static string GetString036() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583699), resourceCulture);
    }
    
    internal static string GetString037() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583675), resourceCulture);
    }
    
    internal static string GetString038() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583645), resourceCulture);
    }
    
    internal static string GetString039() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583607), resourceCulture);
    }
    
    internal static string GetString040() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583572), resourceCulture);
    }
    
    internal static string GetString041() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584015), resourceCulture);
    }
    
    internal static string GetString042() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584016), resourceCulture);
    }
    
    internal static string GetString043() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583944), resourceCulture);
    }
    
    internal static string GetString044() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583915), resourceCulture);
    }
    
    internal static string GetString045() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583885), resourceCulture);
    }
    
    internal static string GetString046() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583856), resourceCulture);
    }
    
    internal static string GetString047() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583831), resourceCulture);
    }
    
    internal static string GetString048() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584288), resourceCulture);
    }
    
    internal static string GetString049() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030579962), resourceCulture);
    }
    
    internal static string GetString050() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584287), resourceCulture);
    }
    
    internal static string GetString051() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584232), resourceCulture);
    }
    
    internal static string GetString052() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584204), resourceCulture);
    }
    
    internal static string GetString053() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584171), resourceCulture);
    }
    
    internal static string GetString054() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584153), resourceCulture);
    }
    
    internal static string GetString055() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584076), resourceCulture);
    }
    
    internal static string GetString056() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582508), resourceCulture);
    }
    
    internal static string GetString057() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582476), resourceCulture);
    }
    
    internal static string GetString058() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582439), resourceCulture);
    }
    
    internal static string GetString059() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582408), resourceCulture);
    }
    
    internal static string GetString060() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582371), resourceCulture);
    }
    
    internal static string GetString061() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582366), resourceCulture);
    }
    
    internal static string GetString062() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582333), resourceCulture);
    }
    
    internal static string GetString063() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582299), resourceCulture);
    }
    
    internal static string GetString064() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582770), resourceCulture);
    }
    
    internal static string GetString065() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582738), resourceCulture);
    }
    
    internal static string GetString066() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582704), resourceCulture);
    }
    
    internal static string GetString067() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582674), resourceCulture);
    }
    
    internal static string GetString068() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582648), resourceCulture);
    }
    
    internal static string GetString069() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582616), resourceCulture);
    }
    
    internal static string GetString070() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582585), resourceCulture);
    }
    
    internal static string GetString071() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582556), resourceCulture);
    }
    
    internal static string GetString072() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583035), resourceCulture);
    }
    
    internal static string GetString073() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583003), resourceCulture);
    }
    
    internal static string GetString074() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582975), resourceCulture);
    }
    
    internal static string GetString075() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582913), resourceCulture);
    }
    
    internal static string GetString076() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582885), resourceCulture);
    }
    
    internal static string GetString077() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582857), resourceCulture);
    }
    
    internal static string GetString078() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582821), resourceCulture);
    }
    
    internal static string GetString079() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030582787), resourceCulture);
    }
    
    internal static string GetString080() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583274), resourceCulture);
    }
    
    internal static string GetString081() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583241), resourceCulture);
    }
    
    internal static string GetString082() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583223), resourceCulture);
    }
    
    internal static string GetString083() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583191), resourceCulture);
    }
    
    internal static string GetString084() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583165), resourceCulture);
    }
    
    internal static string GetString085() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583106), resourceCulture);
    }
    
    internal static string GetString086() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583085), resourceCulture);
    }
    
    internal static string GetString087() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583096), resourceCulture);
    }
    
    internal static string GetString088() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030583066), resourceCulture);
    }
    
    internal static string GetString089() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585598), resourceCulture);
    }
    
    internal static string GetString090() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585539), resourceCulture);
    }
    
    internal static string GetString091() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585514), resourceCulture);
    }
    
    internal static string GetString092() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585482), resourceCulture);
    }
    
    internal static string GetString093() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585488), resourceCulture);
    }
    
    internal static string GetString094() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585461), resourceCulture);
    }
    
    internal static string GetString095() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585431), resourceCulture);
    }
    
    internal static string GetString096() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585402), resourceCulture);
    }
    
    internal static string GetString097() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585375), resourceCulture);
    }
    
    internal static string GetString098() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585827), resourceCulture);
    }
    
    internal static string GetString099() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585795), resourceCulture);
    }
    
    internal static string GetString100() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585762), resourceCulture);
    }
    
    internal static string GetString101() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585741), resourceCulture);
    }
    
    internal static string GetString102() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585704), resourceCulture);
    }
    
    internal static string GetString103() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585670), resourceCulture);
    }
    
    internal static string GetString104() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585659), resourceCulture);
    }
    
    internal static string GetString105() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585624), resourceCulture);
    }
    
    internal static string GetString106() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586096), resourceCulture);
    }
    
    internal static string GetString107() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586026), resourceCulture);
    }
    
    internal static string GetString108() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586014), resourceCulture);
    }
    
    internal static string GetString109() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585935), resourceCulture);
    }
    
    internal static string GetString110() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585897), resourceCulture);
    }
    
    internal static string GetString111() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585871), resourceCulture);
    }
    
    internal static string GetString112() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030585878), resourceCulture);
    }
    
    internal static string GetString113() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586338), resourceCulture);
    }
    
    internal static string GetString114() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586334), resourceCulture);
    }
    
    internal static string GetString115() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586300), resourceCulture);
    }
    
    internal static string GetString116() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586270), resourceCulture);
    }
    
    internal static string GetString117() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586237), resourceCulture);
    }
    
    internal static string GetString118() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586182), resourceCulture);
    }
    
    internal static string GetString119() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586173), resourceCulture);
    }
    
    internal static string GetString120() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030586140), resourceCulture);
    }
    
    internal static string GetString121() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584560), resourceCulture);
    }
    
    internal static string GetString122() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584506), resourceCulture);
    }
    
    internal static string GetString123() {
        return GetResourceManager().GetString(ResourceStringLoader.GetString(1030584448), resourceCulture);
    }
}
