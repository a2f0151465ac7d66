using System.ComponentModel;

namespace PrivaLio
{
    /// <summary>
    /// The system's message text of a Win32 error code.
    /// </summary>
    public class HResultConvertToMessage
    {
        public string GetMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }
    }
}
