namespace SCMLib.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.: the object type, path and action of an event log clearance.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CoreResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SCMLib.Properties.CoreResources", typeof(CoreResources).Assembly);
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
        
        internal static string ActionEventLog {
            get {
                return ResourceManager.GetString("ActionEventLog", resourceCulture);
            }
        }
        
        internal static string DetailCategory_ApplicationEventLog {
            get {
                return ResourceManager.GetString("DetailCategory_ApplicationEventLog", resourceCulture);
            }
        }
        
        internal static string ObjectType_Settings {
            get {
                return ResourceManager.GetString("ObjectType_Settings", resourceCulture);
            }
        }
    }
}
