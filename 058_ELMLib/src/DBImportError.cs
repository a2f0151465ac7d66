/*
 * Serializable record of one import error: its message, stack trace and occurrence count. Both
 * strings default to empty.
 */
namespace ELMLib
{
    [System.Serializable]
    public class DBImportError
    {
        public string Message = string.Empty;
        public string StackTrace = string.Empty;
        public int OccuredCount;
    }
}
