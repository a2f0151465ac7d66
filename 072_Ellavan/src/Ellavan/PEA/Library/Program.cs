/*
 * Process-wide static settings shared across the library: the license manager, edition and trace
 * flags, the SMTP timeout, and registry key paths built from the root key name and the product
 * code.
 */
namespace Ellavan.PEA.Library
{
    public class Program
    {        
        public static Ellavan.PEA.Library.License.ILicenseManager License;

        public static bool MbFullVersion = false;
        static public int TraceLevel;

        static public string StrNotifyEmailType = string.Empty;
		static public int SMTPTimeout = 100000;

		static public readonly string RootRegKeyName = "Password Expiration Notifier & Reporter";
		static public readonly string Productcode = "{6A067B18-B0DE-43a1-B46B-0AF613F4468F}";

		static public readonly string ProductRegSubKey = @"SOFTWARE\" + RootRegKeyName + @"\"+ Productcode +@"\";
        /// <summary>
        /// Same key under Wow6432Node, which is where a 32-bit application's registry view sits on
        /// 64-bit Windows.
        /// </summary>
        static public readonly string ProductReg64SubKey = @"SOFTWARE\Wow6432Node\" + RootRegKeyName + @"\" + Productcode + @"\";
        static public readonly string EngineModuleName = @"AEProc.exe";

        public static bool IsConsoleRun = false;
    }
}
