namespace Ellavan.Spa.Core.Common.Utils
{
    /// <summary>
    /// The deploy tool's (RemExec) switch names, argument templates and messages.
    /// </summary>
    public static class DefResources
    {
        public const string ArgumentIsEmptyException = "Argument '%ARG%' is empty.";
        public const string ArgumentIsEmptyExceptionMessageTemplate = "Argument '%ARG%' cannot be empty.";
        public const string ArgumentNameToken = "%ARG%";
        public const string ArgumentNullException = "Argument cannot be null.";
        public const string ArgumentNullIRemExecOptions = "options";
        public const string IRemExecOptionsTarget = "IRemExecOptions.Target";
        public const string NamePackage = "Package";
        public const string NameProgram = "Program";
        public const string NameUser = "User";
        public const string nameSource = "source";
        public const string LogMessageStartingRemExecWithArgs = "Starting RemExec with arguments: {0}";
        public const string LogMessageUnexpectedErrorWhileWaitingForProcess = "Unexpected error while waiting for the RemExec process.";
        public const string LogMessageOptionArguments = "arguments";
        public const string LogMessageOptionCopyfileswildcards = "copyfileswildcards";
        public const string LogMessageOptionImpersonate = "impersonate";
        public const string LogMessageOptionImpersonatenetonly = "impersonatenetonly";
        public const string LogMessageOptionLogdirectory = "logdirectory";
        public const string LogMessageOptionPackage = "package";
        public const string LogMessageOptionPassword = "password";
        public const string LogMessageOptionPowershell = "powershell";
        public const string LogMessageOptionRemotecomputer = "remotecomputer";
        public const string LogMessageOptionUser = "user";
        public const string LogMessageOptionWaitts = "waitts";
        public const string LogMessageOptionprogram = "program";
        public const string LogMessageRemExecOptionsContractName = "encryptparameters";
        public const string LogMessageRemExecOptionsStartinprogramdir = "startinprogramdir";
        public const string remExecComParameterNameTemplate = "/{0}";
        public const string remExecComParameterValueTemplate = "/{0}:{1}";
        public const string remExecComQuotedParameterValueTemplate = "/{0}:\"{1}\"";
        public const string TargetCommand = "SELECT ProcessId FROM Win32_Process WHERE Name = '{0}'";
    }

    /// <summary>
    /// How the deploy tool's switches spell a boolean.
    /// </summary>
    public static class BooleanString
    {
        public const string True = "true";
        public const string False = "false";
    }
}
