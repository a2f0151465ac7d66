namespace Ellavan.Spa.Common.Data {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.Spa.Common.Data.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleting data set file '{0}'..
        /// </summary>
        internal static string DeleteFileTraceFormat {
            get {
                return ResourceManager.GetString("DeleteFileTraceFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data set file '{0}' is closed..
        /// </summary>
        internal static string DisposeDebugFormat {
            get {
                return ResourceManager.GetString("DisposeDebugFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The string '{0}' does not end with '{1}'..
        /// </summary>
        internal static string EFmt_DateStringNotEndsWith {
            get {
                return ResourceManager.GetString("EFmt_DateStringNotEndsWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The string '{0}' does not start with '{1}'..
        /// </summary>
        internal static string EFmt_DateStringNotStartsWith {
            get {
                return ResourceManager.GetString("EFmt_DateStringNotStartsWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file extension '{1}' is not the expected '{0}'..
        /// </summary>
        internal static string EFmt_FileExtNotExpected {
            get {
                return ResourceManager.GetString("EFmt_FileExtNotExpected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to delete data set file '{0}'..
        /// </summary>
        internal static string FailDeleteFileDebugFormat {
            get {
                return ResourceManager.GetString("FailDeleteFileDebugFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moving data set file '{0}' to '{1}'..
        /// </summary>
        internal static string MoveFileFormat {
            get {
                return ResourceManager.GetString("MoveFileFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to .deleted.
        /// </summary>
        internal static string TempFileDeletedPostfix {
            get {
                return ResourceManager.GetString("TempFileDeletedPostfix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to .tmp.
        /// </summary>
        internal static string TempFileExtension {
            get {
                return ResourceManager.GetString("TempFileExtension", resourceCulture);
            }
        }
    }
}
