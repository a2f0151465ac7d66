/*
 * Starts an external executable with a command line built from option objects, or finds an already
 * running instance of it through a WMI process query, and waits for it to exit. Install validates
 * the options, builds the arguments, logs a copy without the password, starts the process hidden
 * and blocks on its handle. WaitForExit with options rebuilds the two remote-computer fragments
 * Install writes and attaches to the first running process whose command line contains both. The
 * two paths share one wait routine that also watches an optional cancellation handle. Static
 * helpers protect strings with DPAPI and Base64-encode the result.
 */
using Common.Logging;
using Ellavan.Spa.Core.Common.Utils;
using Ellavan.Spa.Core.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Ellavan.Spa.Core
{
    public class RemExec : IRemExec
    {
        /// <summary>
        /// The WMI Win32_Process properties the wait for the deploy program reads.
        /// </summary>
        private static class Params
        {
            public const string CommandLine = "CommandLine";
            public const string ProcessId = "ProcessId";
        }

        /// <summary>
        /// WaitForExit compares the wait result against these values; the cancellation handle is
        /// always added second, at index 1, which matches the cancelled value.
        /// </summary>
        private const uint WaitResultAbandoned = 129;
        private const uint WaitResultCancelled = 1;
        private const uint WaitResultTimeout = 258;

        /// <summary>
        /// Used both as the executable that Install starts and, by its file name alone, as the
        /// process name the WMI lookup searches for.
        /// </summary>
        private readonly string _path;
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        public RemExec(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Attaches to a running instance instead of starting one, and returns null when no
        /// matching process is found or the lookup fails.
        /// </summary>
        public int? WaitForExit(RemExecInstallOptions options, UInt32 waitTimeout)
        {
            if (options == null)
            {
				throw new ArgumentNullException(DefResources.ArgumentNullIRemExecOptions);
            }

			// Overload resolution picks the install overload, so Package and TargetComputer must
			// be non-empty here just as in Install.
			EnsureOptionsAreValid(options);

            var processName = System.IO.Path.GetFileName(_path);
            // Both fragments are built exactly as Install builds them, so a process started with a
            // different B64StringFormat or target will not match.
            var imageNames = new HashSet<string>
                                 {
                                     GetRemoteComputerArgument(),
                                     GetRemoteComputerArgument(options.TargetComputer, options.B64StringFormat)
                                 };
	        var process = WaitForProcess(processName, imageNames);

            return process == null ? (int?)null : WaitForExit(options.CancellationHandle, process, waitTimeout);
        }

        public int Install(RemExecInstallOptions options, UInt32 waitTimeout)
        {
			if (options == null)
				throw new ArgumentNullException(DefResources.ArgumentNullIRemExecOptions);
			
			EnsureOptionsAreValid(options);

			string outputArguments;
			
			// arguments holds the full line with the password option last, while outputArguments
			// is the same line without it and is the only form that is logged.
			var arguments = GetInstallArguments(options, out outputArguments);

			logger.InfoFormat(CultureInfo.InvariantCulture, DefResources.LogMessageStartingRemExecWithArgs, outputArguments);

			return StartAndWait(arguments, options.CancellationHandle, waitTimeout);
        }

        private int StartAndWait(string arguments, WaitHandle cancellation, UInt32 waitTimeout)
        {
            var startInfo = GetRemExecProcessStartInfo();
            startInfo.Arguments = arguments;

            var process = Process.Start(startInfo);
            return WaitForExit(cancellation, process, waitTimeout);
        }

        private static int WaitForExit(WaitHandle cancellation, Process process, UInt32 waitTimeout)
        {
			// The process handle comes first and the optional cancellation handle second; waitAll
			// is false, so whichever is signalled first ends the wait.
			List<IntPtr> handles = new List<IntPtr> { process.Handle };

            if (cancellation != null)
                handles.Add(cancellation.Handle);

			uint result = Ellavan.Spa.Common.Utils.WaitForMultipleObjects((uint)handles.Count, handles.ToArray(), false, waitTimeout);
			// These exceptions are thrown before ExitCode is read, and the process is left running
			// when they propagate.
			if (result == WaitResultAbandoned)
			{
				throw new AbandonedMutexException();
			}
			if (result == WaitResultCancelled)
			{
				throw new OperationCanceledException();
			}
			if (result == WaitResultTimeout)
			{
				throw new TimeoutException();
			}

			// Any other result, including the process handle being signalled, reads the exit code.
			return process.ExitCode;
        }

        private ProcessStartInfo GetRemExecProcessStartInfo()
        {
            // UseShellExecute must be false for CreateNoWindow to take effect, and the arguments
            // are passed to the executable as given.
            return new ProcessStartInfo
            {
                FileName = _path,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
            };
        }

        private static string GetInstallArguments(RemExecInstallOptions options, out string outputArguments)
        {
        string password;

        // Order is the shared options, then the remote-computer flag set to True, then the
        // package, so an install line carries both remote-computer fragments that the WMI lookup
        // searches for.
        var inputs = new List<string>
        {
            AddRemExecOption(options, out password),
            GetRemoteComputerArgument(),
            BuildCommandLineArgument(DefResources.LogMessageOptionPackage, options.Package, options.B64StringFormat),
        };

        return GetFinalArguments(inputs, password, out outputArguments);
		}

        private static string GetRunArguments(RemExecStartOptions options, out string outputArguments)
        {
        string password;

        var inputs = new List<string>
        {
            AddRemExecOption(options, out password),
            BuildCommandLineArgument(DefResources.LogMessageOptionprogram, options.Program, options.B64StringFormat)
        };

        return GetFinalArguments(inputs, password, out outputArguments);
		}

        /// <summary>
        /// Builds the shared options in a fixed order: encryption flag, target, optional PowerShell
        /// flag, arguments, log directory, start-in-program-dir flag, copy wildcards, wait timeout,
        /// user and impersonation flags. Its out parameter carries only the password option, or
        /// null without a user.
        /// </summary>
        private static string AddRemExecOption(RemExecOptions options, out string outputArguments)
        {
            var outputProps = new List<string>
            {
                FormatArgument(DefResources.LogMessageRemExecOptionsContractName, options.EncryptParameters ? BooleanString.True : BooleanString.False, true),
                GetRemoteComputerArgument(options.TargetComputer, options.B64StringFormat)
            };

            if (options.B64StringFormat)
            {
                // The name-only PowerShell flag is emitted exactly when values are Base64-encoded.
                outputProps.Add(BuildCommandLineArgument(DefResources.LogMessageOptionPowershell));
            }

            // All arguments are joined with single spaces into one value that is then encoded and
            // quoted as a whole; an empty collection still emits the option with an empty value.
            var commandLineArguments = String.Join(@" ", options.Arguments.ToArray());
			outputProps.Add(BuildCommandLineArgument(DefResources.LogMessageOptionArguments, commandLineArguments, options.B64StringFormat));

            if (!string.IsNullOrEmpty(options.LogDirectory))
            {
                outputProps.Add(BuildCommandLineArgument(DefResources.LogMessageOptionLogdirectory, options.LogDirectory, options.B64StringFormat));
            }

            outputProps.Add(FormatArgument(DefResources.LogMessageRemExecOptionsStartinprogramdir, options.StartInProgramDir ? BooleanString.True : BooleanString.False, true));

            if (!string.IsNullOrEmpty(options.CopyFilesWildcards))
            {
                outputProps.Add(BuildCommandLineArgument(DefResources.LogMessageOptionCopyfileswildcards, options.CopyFilesWildcards, options.B64StringFormat));
            }

            if (options.WaitTimeout != null)
            {
                // Convert rounds the double to the nearest integer, for example 30.6 becomes 31,
                // and throws OverflowException for negative values or values above
                // UInt32.MaxValue.
                var waitTs = Convert.ToUInt32(options.WaitTimeout, CultureInfo.InvariantCulture);
                outputProps.Add(FormatArgument(DefResources.LogMessageOptionWaitts, waitTs > UInt32.MaxValue ? UInt32.MaxValue : waitTs, false));
            }

            outputArguments = null;

            if (options.User != null)
            {
                outputProps.Add(BuildCommandLineArgument(DefResources.LogMessageOptionUser, options.User.User, options.B64StringFormat));

                // The password ignores B64StringFormat: with EncryptParameters it is
                // DPAPI-protected and Base64-encoded, otherwise it is quoted as plain text; a null
                // password with encryption throws ArgumentNullException.
                outputArguments = FormatArgument(DefResources.LogMessageOptionPassword, TransformString(options.User.Password, options.EncryptParameters), true);
            }

			if (Convert.ToBoolean(options.Impersonate, CultureInfo.InvariantCulture))
            {
                outputProps.Add(BuildCommandLineArgument(DefResources.LogMessageOptionImpersonate));
            }

			if (Convert.ToBoolean(options.ImpersonateNetOnly, CultureInfo.InvariantCulture))
            {
                outputProps.Add(BuildCommandLineArgument(DefResources.LogMessageOptionImpersonatenetonly));
            }

            return ConcatenateArguments(outputProps);
        }
        
        private static string GetRemoteComputerArgument(string targetComputer, bool b64StringFormat)
        {
            return BuildCommandLineArgument(DefResources.LogMessageOptionRemotecomputer, targetComputer, b64StringFormat);
        }

        private static string GetRemoteComputerArgument()
        {
            // Carries the value True rather than a computer name, unlike the two-argument
            // overload, and both forms appear in an install line.
            return FormatArgument(DefResources.LogMessageOptionRemotecomputer, BooleanString.True, true);
        }

        private static string GetFinalArguments(IEnumerable<string> inputArguments, string password, out string outputArguments)
        {
            // For inputs "A" and "B" with password "P", outputArguments becomes "A B" and the
            // method returns "A B P"; without a password both are "A B".
            outputArguments = ConcatenateArguments(inputArguments);

            if (password != null)
            {
                return ConcatenateArguments(new List<string>(inputArguments) { password });
            }

            return outputArguments;
        }

        private static string ConcatenateArguments(IEnumerable<string> arguments)
        {
            string separator = " ";

            var result = String.Join(separator, arguments.ToArray());

            return result;
        }

        private static string BuildCommandLineArgument(string argumentName, string value, bool b64StringFormat)
        {
            var outStr = value;
            if (b64StringFormat)
            {
                // Values are encoded as UTF-16 bytes, so "A" becomes bytes 41 00 and then "QQA=";
                // a null value throws here, which is why the validators reject empty required
                // values.
                outStr = Convert.ToBase64String(Encoding.Unicode.GetBytes(value), Base64FormattingOptions.None);
            }

            return FormatArgument(argumentName, outStr, true);
        }

        /// <summary>
        /// The generic value lets the unsigned wait timeout and string values share the same
        /// templates, formatted with the invariant culture.
        /// </summary>
        private static string FormatArgument<T>(string argumentName, T value, bool quote)
        {
            if (quote)
            {
                return String.Format(CultureInfo.InvariantCulture, DefResources.remExecComQuotedParameterValueTemplate, argumentName, value);
            }

            return String.Format(CultureInfo.InvariantCulture, DefResources.remExecComParameterValueTemplate, argumentName, value);
        }

        private static string BuildCommandLineArgument(string argumentName)
        {
            return String.Format(CultureInfo.InvariantCulture, DefResources.remExecComParameterNameTemplate, argumentName);
        }

        private static void EnsureOptionsAreValid(RemExecOptions options)
        {
            // An empty target is rejected, and so is a user object whose user name is empty, while
            // a null user is allowed and simply omits the user options.
            if (string.IsNullOrEmpty(options.TargetComputer))
            {
                throw new ArgumentException(DefResources.ArgumentIsEmptyException.Replace(DefResources.ArgumentNameToken, DefResources.IRemExecOptionsTarget));
            }

            if ((options.User != null) && (string.IsNullOrEmpty(options.User.User)))
            {
                throw new ArgumentException(DefResources.ArgumentIsEmptyExceptionMessageTemplate.Replace(DefResources.ArgumentNameToken, DefResources.NameUser));
            }
        }

	    private static void EnsureOptionsAreValid(RemExecStartOptions options)
	    {
			if (string.IsNullOrEmpty(options.Program))
            {
                throw new ArgumentException(DefResources.ArgumentIsEmptyExceptionMessageTemplate.Replace(DefResources.ArgumentNameToken, DefResources.NameProgram));
            }

			EnsureOptionsAreValid((RemExecOptions)options);
		}

		private static void EnsureOptionsAreValid(RemExecInstallOptions options)
        {
            if (string.IsNullOrEmpty(options.Package))
            {
                throw new ArgumentException(DefResources.ArgumentIsEmptyExceptionMessageTemplate.Replace(DefResources.ArgumentNameToken, DefResources.NamePackage));
            }

			EnsureOptionsAreValid((RemExecOptions)options);
        }
		
		private static Process WaitForProcess(string processName, HashSet<string> imageNames)
	    {
		    try
		    {
			    // The query is built from a resource template and the executable's file name, and
			    // it returns processes that the loop filters by command line.
			    using (var searcher = new ManagementObjectSearcher(string.Format(CultureInfo.InvariantCulture, DefResources.TargetCommand, processName)))
			    {
				    foreach (var managementBaseObject in searcher.Get())
				    {
					    var managementObject = (ManagementObject)managementBaseObject;

					    var commandLine = managementObject[Params.CommandLine] as string;
					    if (commandLine == null)
					    {
						    continue;
					    }

					    // A process matches only when every fragment appears in its command line,
					    // compared case-insensitively; the first match in query order wins.
					    if (imageNames.Any(k => commandLine.IndexOf(k, StringComparison.OrdinalIgnoreCase) == -1))
					    {
						    continue;
					    }

					    var processId = Convert.ToInt32(managementObject[Params.ProcessId], CultureInfo.InvariantCulture);
					    return Process.GetProcessById(processId);
				    }
			    }
		    }
		    catch (Exception ex)
		    {
			    // Any failure, including a process that exits before GetProcessById, is logged and
			    // turned into a null result.
			    logger.Error(DefResources.LogMessageUnexpectedErrorWhileWaitingForProcess, ex);
		    }

		    return null;
	    }

		public static string TransformString(string source, bool encrypt)
		{
			if (encrypt)
			{
				// DPAPI with CurrentUser scope and no entropy, so only the same user account can
				// unprotect the value.
				var buffer = EncryptString(source, null, DataProtectionScope.CurrentUser);

				return buffer;
			}
			return source;
		}

		public static string EncryptString(string source, byte[] entropy, DataProtectionScope protectionScope)
		{
			if (source == null)
				throw new ArgumentNullException(DefResources.nameSource);

			// The UTF-16 bytes are protected and then Base64-encoded so the result fits in a
			// command line.
			var sourceBytes = Encoding.Unicode.GetBytes(source);
			var resultBuffer = ProtectedData.Protect(sourceBytes, entropy, protectionScope);
			var encryptedTextBuffer = Convert.ToBase64String(resultBuffer);
			return encryptedTextBuffer;
		}

		/// <summary>
		/// Protects raw bytes with the caller's entropy and scope and returns them without Base64
		/// encoding.
		/// </summary>
		public static byte[] ProtectData(byte[] buffer, byte[] entropy, DataProtectionScope protectionScope)
		{
			if (buffer == null)
				throw new ArgumentNullException(DefResources.ArgumentNullException);

			var resultBuffer = ProtectedData.Protect(buffer, entropy, protectionScope);
			return resultBuffer;
		}
    }
}
