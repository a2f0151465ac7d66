namespace SCMLib
{
    /// <summary>
    /// Names of the WMI class, methods and properties the remote agent installer calls. Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class Consts
    {
        public const string CreateMethod = "CreateMethod";
        public const string ProcessId = "ProcessId";
        public const string ReturnValue = "ReturnValue";
        public const string Win32_Process = "Win32_Process";
        public const string awkWMICreateWhatalias = "awkWMICreateWhatalias";
        public const string cMDLINE = "cMDLINE";
        public const string connectionUriFormatter = "connectionUriFormatter";
        public const string errorInstallLogFileName = "errorInstallLogFileName";
        public const string installLog2FileName = "installLog2FileName";
        public const string installLogFileName = "installLogFileName";
        public const string msiexecExpression = "msiexecExpression";
        public const string msiexecInstallCommand = "msiexecInstallCommand";
        public const string msiexecUninstallCommand = "msiexecUninstallCommand";
        public const string win32LogicalDiskQuerystring = "win32LogicalDiskQuerystring";
    }
}
