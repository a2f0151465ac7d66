[System.Diagnostics.DebuggerNonUserCode]
[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class Messages
{
   private static System.Resources.ResourceManager _resourceManager;
   private static System.Globalization.CultureInfo _culture;

   internal static System.Resources.ResourceManager GetResourceManager()
   {
      if (_resourceManager == null)
      {
         _resourceManager = new System.Resources.ResourceManager(EncodedStringTable.GetString(-1020363817), typeof(Messages).Assembly);
      }
      return _resourceManager;
   }

   internal static System.Globalization.CultureInfo GetCulture()
   {
      return _culture;
   }

   internal static void SetCulture(System.Globalization.CultureInfo culture)
   {
      _culture = culture;
   }

   internal static string GetMessage001() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363816), _culture); }
   internal static string GetMessage002() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363891), _culture); }
   internal static string GetMessage003() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363706), _culture); }
   internal static string GetMessage004() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363750), _culture); }
   internal static string GetMessage005() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363524), _culture); }
   internal static string GetMessage006() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363567), _culture); }
   internal static string GetMessage007() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363588), _culture); }
   internal static string GetMessage008() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363630), _culture); }
   internal static string GetMessage009() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363410), _culture); }
   internal static string GetMessage010() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363488), _culture); }
   internal static string GetMessage011() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363270), _culture); }

   internal static System.Drawing.Icon GetIcon()
   {
      return (System.Drawing.Icon)GetResourceManager().GetObject(EncodedStringTable.GetString(-1020363325), _culture);
   }

   internal static string GetMessage012() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363339), _culture); }
   internal static string GetMessage013() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363144), _culture); }
   internal static string GetMessage014() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363201), _culture); }
   internal static string GetMessage015() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363234), _culture); }
   internal static string GetMessage016() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363030), _culture); }
   internal static string GetMessage017() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363063), _culture); }
   internal static string GetMessage018() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020363095), _culture); }
   internal static string GetMessage019() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362890), _culture); }
   internal static string GetMessage020() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362939), _culture); }
   internal static string GetMessage021() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362960), _culture); }
   internal static string GetMessage022() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362974), _culture); }
   internal static string GetMessage023() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362981), _culture); }
   internal static string GetMessage024() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362764), _culture); }
   internal static string GetMessage025() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362781), _culture); }
   internal static string GetMessage026() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362787), _culture); }
   internal static string GetMessage027() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362823), _culture); }
   internal static string GetMessage028() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020362833), _culture); }
   internal static string GetMessage029() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370817), _culture); }
   internal static string GetMessage030() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370863), _culture); }
   internal static string GetMessage031() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370867), _culture); }
   internal static string GetMessage032() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370906), _culture); }
   internal static string GetMessage033() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370938), _culture); }
   internal static string GetMessage034() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370702), _culture); }
   internal static string GetMessage035() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370736), _culture); }
   internal static string GetMessage036() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370764), _culture); }
   internal static string GetMessage037() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370776), _culture); }
   internal static string GetMessage038() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370803), _culture); }
   internal static string GetMessage039() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370583), _culture); }
   internal static string GetMessage040() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370616), _culture); }
   internal static string GetMessage041() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370645), _culture); }
   internal static string GetMessage042() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370675), _culture); }
   internal static string GetMessage043() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370462), _culture); }
   internal static string GetMessage044() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370489), _culture); }
   internal static string GetMessage045() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370500), _culture); }
   internal static string GetMessage046() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370553), _culture); }
   internal static string GetMessage047() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370318), _culture); }
   internal static string GetMessage048() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370326), _culture); }
   internal static string GetMessage049() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370358), _culture); }
   internal static string GetMessage050() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370416), _culture); }
   internal static string GetMessage051() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370420), _culture); }
   internal static string GetMessage052() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370203), _culture); }
   internal static string GetMessage053() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370223), _culture); }
   internal static string GetMessage054() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370232), _culture); }
   internal static string GetMessage055() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370259), _culture); }
   internal static string GetMessage056() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370292), _culture); }
   internal static string GetMessage057() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370067), _culture); }
   internal static string GetMessage058() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370110), _culture); }
   internal static string GetMessage059() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370130), _culture); }
   internal static string GetMessage060() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370170), _culture); }
   internal static string GetMessage061() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369947), _culture); }
   internal static string GetMessage062() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369984), _culture); }
   internal static string GetMessage063() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020370005), _culture); }
   internal static string GetMessage064() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369802), _culture); }
   internal static string GetMessage065() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369831), _culture); }
   internal static string GetMessage066() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369857), _culture); }
   internal static string GetMessage067() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369892), _culture); }
   internal static string GetMessage068() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369680), _culture); }
   internal static string GetMessage069() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369685), _culture); }
   internal static string GetMessage070() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369713), _culture); }
   internal static string GetMessage071() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369746), _culture); }
   internal static string GetMessage072() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369784), _culture); }
   internal static string GetMessage073() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369555), _culture); }
   internal static string GetMessage074() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369587), _culture); }
   internal static string GetMessage075() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369628), _culture); }
   internal static string GetMessage076() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369635), _culture); }
   internal static string GetMessage077() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369419), _culture); }
   internal static string GetMessage078() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369427), _culture); }
   internal static string GetMessage079() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369470), _culture); }
   internal static string GetMessage080() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369501), _culture); }
   internal static string GetMessage081() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369530), _culture); }
   internal static string GetMessage082() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369285), _culture); }
   internal static string GetMessage083() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369319), _culture); }
   internal static string GetMessage084() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369351), _culture); }
   internal static string GetMessage085() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369379), _culture); }
   internal static string GetMessage086() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369162), _culture); }
   internal static string GetMessage087() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369176), _culture); }
   internal static string GetMessage088() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369204), _culture); }
   internal static string GetMessage089() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369248), _culture); }
   internal static string GetMessage090() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369253), _culture); }
   internal static string GetMessage091() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369038), _culture); }
   internal static string GetMessage092() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369069), _culture); }
   internal static string GetMessage093() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369091), _culture); }
   internal static string GetMessage094() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369110), _culture); }
   internal static string GetMessage095() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020369145), _culture); }
   internal static string GetMessage096() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020368910), _culture); }
   internal static string GetMessage097() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020368937), _culture); }
   internal static string GetMessage098() { return GetResourceManager().GetString(EncodedStringTable.GetString(-1020368952), _culture); }
}
