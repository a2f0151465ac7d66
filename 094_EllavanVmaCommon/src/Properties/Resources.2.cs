namespace Ellavan.Vma.Common.Properties {
    
    // Entries the code asks for that the shipped designer file lacks. Their texts were not
    // shipped, so the resource file holds each entry's name as its text.
    internal partial class Resources {
        
        internal static string GetLogsTitleWarning {
            get {
                return ResourceManager.GetString("GetLogsTitleWarning", resourceCulture);
            }
        }
        
        internal static string GetLogsTitleSuccess {
            get {
                return ResourceManager.GetString("GetLogsTitleSuccess", resourceCulture);
            }
        }
        
        internal static string GetLogsTitleError {
            get {
                return ResourceManager.GetString("GetLogsTitleError", resourceCulture);
            }
        }
        
        internal static string EventAsStringNotNull {
            get {
                return ResourceManager.GetString("EventAsStringNotNull", resourceCulture);
            }
        }
        
        internal static string EventAsStringException {
            get {
                return ResourceManager.GetString("EventAsStringException", resourceCulture);
            }
        }
        
        internal static string CollectionTask_CannotWriteEventToLog {
            get {
                return ResourceManager.GetString("CollectionTask_CannotWriteEventToLog", resourceCulture);
            }
        }
        
        internal static string AppendEventToEventLogException {
            get {
                return ResourceManager.GetString("AppendEventToEventLogException", resourceCulture);
            }
        }
    }
}
