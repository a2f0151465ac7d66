/*
 * Win32Exception whose ToString adds the native error code on a new line, so error 5 ends with
 * "Native error code: 5".
 */
using System.ComponentModel;

namespace Ellavan.Registry
{
    public class Win32ErrorException : Win32Exception
    {
        public Win32ErrorException(int error) : base(error)
        {
        }

        public override string ToString()
        {
            return string.Format("{0}{1}{2}{3}", base.ToString(), System.Environment.NewLine, "Native error code: ", NativeErrorCode);
        }
    }
}
