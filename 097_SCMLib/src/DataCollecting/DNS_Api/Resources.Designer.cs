namespace SCMLib.DataCollecting.DNS_Api {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.: the texts of the DNS server's
    ///   audited changes (setting names as the events give them upper-cased, detail labels, correlation ids).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SCMLib.DataCollecting.DNS_Api.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AgingState {
            get {
                return ResourceManager.GetString("AgingState", resourceCulture);
            }
        }
        
        internal static string DnsAdministrationMessageLabel {
            get {
                return ResourceManager.GetString("DnsAdministrationMessageLabel", resourceCulture);
            }
        }
        
        internal static string DnsAdministrationMessageLabel2 {
            get {
                return ResourceManager.GetString("DnsAdministrationMessageLabel2", resourceCulture);
            }
        }
        
        internal static string DnsAdministrationMessageLabel3 {
            get {
                return ResourceManager.GetString("DnsAdministrationMessageLabel3", resourceCulture);
            }
        }
        
        internal static string DNSFromIP {
            get {
                return ResourceManager.GetString("DNSFromIP", resourceCulture);
            }
        }
        
        internal static string DnsGroupWhat {
            get {
                return ResourceManager.GetString("DnsGroupWhat", resourceCulture);
            }
        }
        
        internal static string DnsWhere {
            get {
                return ResourceManager.GetString("DnsWhere", resourceCulture);
            }
        }
        
        internal static string DnsWho {
            get {
                return ResourceManager.GetString("DnsWho", resourceCulture);
            }
        }
        
        internal static string DynamicUpdatesRequest {
            get {
                return ResourceManager.GetString("DynamicUpdatesRequest", resourceCulture);
            }
        }
        
        internal static string GroupPolicyObjectType {
            get {
                return ResourceManager.GetString("GroupPolicyObjectType", resourceCulture);
            }
        }
        
        internal static string RecordCorrelDetailName {
            get {
                return ResourceManager.GetString("RecordCorrelDetailName", resourceCulture);
            }
        }
        
        internal static string RequestForResolution {
            get {
                return ResourceManager.GetString("RequestForResolution", resourceCulture);
            }
        }
        
        internal static string RRdata {
            get {
                return ResourceManager.GetString("RRdata", resourceCulture);
            }
        }
        
        internal static string RRtype {
            get {
                return ResourceManager.GetString("RRtype", resourceCulture);
            }
        }
        
        internal static string ServerSetting1 {
            get {
                return ResourceManager.GetString("ServerSetting1", resourceCulture);
            }
        }
        
        internal static string ServerSetting10 {
            get {
                return ResourceManager.GetString("ServerSetting10", resourceCulture);
            }
        }
        
        internal static string ServerSetting10Detail {
            get {
                return ResourceManager.GetString("ServerSetting10Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting11 {
            get {
                return ResourceManager.GetString("ServerSetting11", resourceCulture);
            }
        }
        
        internal static string ServerSetting11Detail {
            get {
                return ResourceManager.GetString("ServerSetting11Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting12 {
            get {
                return ResourceManager.GetString("ServerSetting12", resourceCulture);
            }
        }
        
        internal static string ServerSetting12Detail {
            get {
                return ResourceManager.GetString("ServerSetting12Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting13 {
            get {
                return ResourceManager.GetString("ServerSetting13", resourceCulture);
            }
        }
        
        internal static string ServerSetting13Detail {
            get {
                return ResourceManager.GetString("ServerSetting13Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting14 {
            get {
                return ResourceManager.GetString("ServerSetting14", resourceCulture);
            }
        }
        
        internal static string ServerSetting14Detail {
            get {
                return ResourceManager.GetString("ServerSetting14Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting15 {
            get {
                return ResourceManager.GetString("ServerSetting15", resourceCulture);
            }
        }
        
        internal static string ServerSetting15Detail {
            get {
                return ResourceManager.GetString("ServerSetting15Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting16 {
            get {
                return ResourceManager.GetString("ServerSetting16", resourceCulture);
            }
        }
        
        internal static string ServerSetting16Detail {
            get {
                return ResourceManager.GetString("ServerSetting16Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting17 {
            get {
                return ResourceManager.GetString("ServerSetting17", resourceCulture);
            }
        }
        
        internal static string ServerSetting18 {
            get {
                return ResourceManager.GetString("ServerSetting18", resourceCulture);
            }
        }
        
        internal static string ServerSetting18Detail {
            get {
                return ResourceManager.GetString("ServerSetting18Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting19 {
            get {
                return ResourceManager.GetString("ServerSetting19", resourceCulture);
            }
        }
        
        internal static string ServerSetting19Detail {
            get {
                return ResourceManager.GetString("ServerSetting19Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting1Detail {
            get {
                return ResourceManager.GetString("ServerSetting1Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting2 {
            get {
                return ResourceManager.GetString("ServerSetting2", resourceCulture);
            }
        }
        
        internal static string ServerSetting20 {
            get {
                return ResourceManager.GetString("ServerSetting20", resourceCulture);
            }
        }
        
        internal static string ServerSetting20Detail {
            get {
                return ResourceManager.GetString("ServerSetting20Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting21 {
            get {
                return ResourceManager.GetString("ServerSetting21", resourceCulture);
            }
        }
        
        internal static string ServerSetting21Detail {
            get {
                return ResourceManager.GetString("ServerSetting21Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting22 {
            get {
                return ResourceManager.GetString("ServerSetting22", resourceCulture);
            }
        }
        
        internal static string ServerSetting22Detail {
            get {
                return ResourceManager.GetString("ServerSetting22Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting23 {
            get {
                return ResourceManager.GetString("ServerSetting23", resourceCulture);
            }
        }
        
        internal static string ServerSetting23Detail {
            get {
                return ResourceManager.GetString("ServerSetting23Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting24 {
            get {
                return ResourceManager.GetString("ServerSetting24", resourceCulture);
            }
        }
        
        internal static string ServerSetting24Detail {
            get {
                return ResourceManager.GetString("ServerSetting24Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting25 {
            get {
                return ResourceManager.GetString("ServerSetting25", resourceCulture);
            }
        }
        
        internal static string ServerSetting25Detail {
            get {
                return ResourceManager.GetString("ServerSetting25Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting26 {
            get {
                return ResourceManager.GetString("ServerSetting26", resourceCulture);
            }
        }
        
        internal static string ServerSetting26Detail {
            get {
                return ResourceManager.GetString("ServerSetting26Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting27 {
            get {
                return ResourceManager.GetString("ServerSetting27", resourceCulture);
            }
        }
        
        internal static string ServerSetting27Detail {
            get {
                return ResourceManager.GetString("ServerSetting27Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting28 {
            get {
                return ResourceManager.GetString("ServerSetting28", resourceCulture);
            }
        }
        
        internal static string ServerSetting28Detail {
            get {
                return ResourceManager.GetString("ServerSetting28Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting29 {
            get {
                return ResourceManager.GetString("ServerSetting29", resourceCulture);
            }
        }
        
        internal static string ServerSetting29Detail {
            get {
                return ResourceManager.GetString("ServerSetting29Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting2Detail {
            get {
                return ResourceManager.GetString("ServerSetting2Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting3 {
            get {
                return ResourceManager.GetString("ServerSetting3", resourceCulture);
            }
        }
        
        internal static string ServerSetting30 {
            get {
                return ResourceManager.GetString("ServerSetting30", resourceCulture);
            }
        }
        
        internal static string ServerSetting30Detail {
            get {
                return ResourceManager.GetString("ServerSetting30Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting31 {
            get {
                return ResourceManager.GetString("ServerSetting31", resourceCulture);
            }
        }
        
        internal static string ServerSetting31Detail {
            get {
                return ResourceManager.GetString("ServerSetting31Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting32Detail {
            get {
                return ResourceManager.GetString("ServerSetting32Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting33 {
            get {
                return ResourceManager.GetString("ServerSetting33", resourceCulture);
            }
        }
        
        internal static string ServerSetting33Detail {
            get {
                return ResourceManager.GetString("ServerSetting33Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting34 {
            get {
                return ResourceManager.GetString("ServerSetting34", resourceCulture);
            }
        }
        
        internal static string ServerSetting34Detail {
            get {
                return ResourceManager.GetString("ServerSetting34Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting35 {
            get {
                return ResourceManager.GetString("ServerSetting35", resourceCulture);
            }
        }
        
        internal static string ServerSetting35Detail {
            get {
                return ResourceManager.GetString("ServerSetting35Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting36 {
            get {
                return ResourceManager.GetString("ServerSetting36", resourceCulture);
            }
        }
        
        internal static string ServerSetting37 {
            get {
                return ResourceManager.GetString("ServerSetting37", resourceCulture);
            }
        }
        
        internal static string ServerSetting37Detail {
            get {
                return ResourceManager.GetString("ServerSetting37Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting3Detail {
            get {
                return ResourceManager.GetString("ServerSetting3Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting4 {
            get {
                return ResourceManager.GetString("ServerSetting4", resourceCulture);
            }
        }
        
        internal static string ServerSetting4Detail {
            get {
                return ResourceManager.GetString("ServerSetting4Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting5 {
            get {
                return ResourceManager.GetString("ServerSetting5", resourceCulture);
            }
        }
        
        internal static string ServerSetting5Detail {
            get {
                return ResourceManager.GetString("ServerSetting5Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting6 {
            get {
                return ResourceManager.GetString("ServerSetting6", resourceCulture);
            }
        }
        
        internal static string ServerSetting6Detail {
            get {
                return ResourceManager.GetString("ServerSetting6Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting7 {
            get {
                return ResourceManager.GetString("ServerSetting7", resourceCulture);
            }
        }
        
        internal static string ServerSetting7Detail {
            get {
                return ResourceManager.GetString("ServerSetting7Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting8 {
            get {
                return ResourceManager.GetString("ServerSetting8", resourceCulture);
            }
        }
        
        internal static string ServerSetting8Detail {
            get {
                return ResourceManager.GetString("ServerSetting8Detail", resourceCulture);
            }
        }
        
        internal static string ServerSetting9 {
            get {
                return ResourceManager.GetString("ServerSetting9", resourceCulture);
            }
        }
        
        internal static string ServerSetting9Detail {
            get {
                return ResourceManager.GetString("ServerSetting9Detail", resourceCulture);
            }
        }
        
        internal static string ZoneChangeDetail {
            get {
                return ResourceManager.GetString("ZoneChangeDetail", resourceCulture);
            }
        }
        
        internal static string ZoneCorrelDetailName {
            get {
                return ResourceManager.GetString("ZoneCorrelDetailName", resourceCulture);
            }
        }
        
        internal static string ZoneSetting1 {
            get {
                return ResourceManager.GetString("ZoneSetting1", resourceCulture);
            }
        }
        
        internal static string ZoneSetting10 {
            get {
                return ResourceManager.GetString("ZoneSetting10", resourceCulture);
            }
        }
        
        internal static string ZoneSetting10Detail {
            get {
                return ResourceManager.GetString("ZoneSetting10Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting11 {
            get {
                return ResourceManager.GetString("ZoneSetting11", resourceCulture);
            }
        }
        
        internal static string ZoneSetting11Detail {
            get {
                return ResourceManager.GetString("ZoneSetting11Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting1Detail {
            get {
                return ResourceManager.GetString("ZoneSetting1Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting2 {
            get {
                return ResourceManager.GetString("ZoneSetting2", resourceCulture);
            }
        }
        
        internal static string ZoneSetting2Detail {
            get {
                return ResourceManager.GetString("ZoneSetting2Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting3 {
            get {
                return ResourceManager.GetString("ZoneSetting3", resourceCulture);
            }
        }
        
        internal static string ZoneSetting3Detail {
            get {
                return ResourceManager.GetString("ZoneSetting3Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting4 {
            get {
                return ResourceManager.GetString("ZoneSetting4", resourceCulture);
            }
        }
        
        internal static string ZoneSetting4Detail {
            get {
                return ResourceManager.GetString("ZoneSetting4Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting5 {
            get {
                return ResourceManager.GetString("ZoneSetting5", resourceCulture);
            }
        }
        
        internal static string ZoneSetting5Detail {
            get {
                return ResourceManager.GetString("ZoneSetting5Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting6 {
            get {
                return ResourceManager.GetString("ZoneSetting6", resourceCulture);
            }
        }
        
        internal static string ZoneSetting6Detail {
            get {
                return ResourceManager.GetString("ZoneSetting6Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting7 {
            get {
                return ResourceManager.GetString("ZoneSetting7", resourceCulture);
            }
        }
        
        internal static string ZoneSetting7Detail {
            get {
                return ResourceManager.GetString("ZoneSetting7Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting8 {
            get {
                return ResourceManager.GetString("ZoneSetting8", resourceCulture);
            }
        }
        
        internal static string ZoneSetting8Detail {
            get {
                return ResourceManager.GetString("ZoneSetting8Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting8Detail2 {
            get {
                return ResourceManager.GetString("ZoneSetting8Detail2", resourceCulture);
            }
        }
        
        internal static string ZoneSetting9 {
            get {
                return ResourceManager.GetString("ZoneSetting9", resourceCulture);
            }
        }
        
        internal static string ZoneSetting9Detail {
            get {
                return ResourceManager.GetString("ZoneSetting9Detail", resourceCulture);
            }
        }
        
        internal static string ZoneSetting9Detail2 {
            get {
                return ResourceManager.GetString("ZoneSetting9Detail2", resourceCulture);
            }
        }
        
        internal static string ZoneSetting9Detail3 {
            get {
                return ResourceManager.GetString("ZoneSetting9Detail3", resourceCulture);
            }
        }
        
        internal static string ZoneSetting9Detail4 {
            get {
                return ResourceManager.GetString("ZoneSetting9Detail4", resourceCulture);
            }
        }
    }
}
