/*
 * Runs a command line through PowerShell and turns the way that process ended into a
 * CollectResult. Run first tries a named lock built from the command parts and ends the host when
 * the lock is not obtained. It then starts the hidden process and blocks on both the process
 * handle and the cancellation token's wait handle. WaitForProcess turns the native wait code into
 * a WaitOutcome. GetResult maps that outcome: the exit code on completion, a kill on timeout, and
 * on cancellation a bounded grace wait before killing. Exit codes that the CollectResult mask
 * check rejects become Unknown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Ellavan.Vma.Common;
using Constants = Ellavan.Vma.Common.Configurations.Host.Constants;

internal sealed class ProcessRunner
{
	private readonly string[] commandAndArguments;
	/// <summary>
	/// Space-joined command line, passed as the PowerShell arguments and repeated in trace
	/// messages.
	/// </summary>
	private readonly string fullCommand;
	private readonly CancellationToken cancellationToken;

	public ProcessRunner(string[] commandAndArguments, CancellationToken cancellationToken)
	{
		if (commandAndArguments == null)
			throw new ArgumentNullException(nameof(commandAndArguments));

		this.commandAndArguments = commandAndArguments;
		this.fullCommand = string.Join(" ", commandAndArguments);
		this.cancellationToken = cancellationToken;
	}

	public CollectResult Run()
	{
		// The lock name is the parts concatenated with no separator, e.g. ["-File","x.ps1"] gives
		// "-Filex.ps1".
		using (var exclusiveAccess = new ExclusiveAccess(string.Join(string.Empty, commandAndArguments), cancellationToken, false))
		{
			if (!exclusiveAccess.TryLock())
			{
				Trace.TraceInformation($"Command '{fullCommand}' is already in progress, exiting...");
				// Failing to take the lock ends the whole host process with exit code 0, so no
				// result reaches the caller.
				Environment.Exit(0);
			}
		}

		var process = Process.Start(CreateProcessStartInfo());
		Trace.TraceInformation("Command '" + fullCommand + "' started, waiting...");
		// Timeout.Infinite is -1, and the unchecked cast gives 0xFFFFFFFF, the Win32 INFINITE
		// value, so only process exit or cancellation ends this wait.
		var waitResult = WaitForProcess(process, timeout: unchecked((uint)Timeout.Infinite), ignoreCancellation: false);
		var result = GetResult(waitResult, process);
		Trace.TraceInformation($"Command '{fullCommand}' completed with result '{result.DetailedInfo()}' ({result})");

		return result;
	}

	/// <summary>
	/// Picks the first running process named after the PowerShell executable whose StartInfo
	/// arguments equal fullCommand, ignoring case.
	/// </summary>
	private bool TryGetExecutingProcess(out Process executingProcess)
	{
		var matchingProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Constants.powershellPath));
		executingProcess = matchingProcesses.FirstOrDefault(
			process => process.StartInfo.Arguments.Equals(fullCommand, StringComparison.InvariantCultureIgnoreCase)
		);

		if (executingProcess != null)
		{
			Trace.TraceInformation($"Exclusively locking command '{fullCommand}'");
			return true;
		}

		return false;
	}

	private ProcessStartInfo CreateProcessStartInfo()
	{
		var proccessStartInfo = new ProcessStartInfo(Constants.powershellPath)
		{
			Arguments = fullCommand,
			UseShellExecute = false,
			WindowStyle = ProcessWindowStyle.Hidden,
			CreateNoWindow = true
		};
		return proccessStartInfo;
	}

	private WaitOutcome WaitForProcess(Process process, UInt32 timeout, bool ignoreCancellation)
	{
		// The process handle sits at index 0 and the cancellation handle at index 1, because the
		// switch below reads the wait code as that index.
		var waitHandles = new List<IntPtr> { process.Handle };
		if (!ignoreCancellation)
		{
			waitHandles.Add(cancellationToken.WaitHandle.Handle);
		}
		var objectWaited = NativeMethods.WaitForMultipleObjects((UInt32)waitHandles.Count, waitHandles.ToArray(), false, timeout);
		Trace.TraceInformation($"Waited for '{fullCommand}', result is {objectWaited}");
		switch (objectWaited)
		{
			// 0xFFFFFFFF is WAIT_FAILED, and the error code is readable because the import sets
			// SetLastError.
			case uint.MaxValue:
				var lastError = Marshal.GetLastWin32Error();
				Trace.TraceError($"Failed to wait for '{fullCommand}', result is ({lastError})");
				throw new Win32Exception(lastError);
			// 129 is WAIT_ABANDONED_0 + 1, an abandoned report for the handle at index 1.
			case 129u:
				Trace.TraceError("Command '" + fullCommand + "' is abandoned");
				throw new AbandonedMutexException();
			// 1 is WAIT_OBJECT_0 + 1, meaning the cancellation handle was signaled, which can only
			// happen when it was added.
			case 1u:
				return new WaitOutcome(WaitReason.Canceled);
			// 258 is WAIT_TIMEOUT.
			case 258u:
				return new WaitOutcome(WaitReason.Timeout);
			// Any other code, in practice 0 for the process handle, is treated as exit, and
			// ExitCode is read from the ended process.
			default:
				return new WaitOutcome(WaitReason.Completed, process.ExitCode);
		}
	}

	private CollectResult GetResult(WaitOutcome waitResult, Process process)
	{
		switch (waitResult.GetReason())
		{
			case WaitReason.Completed:
				return GetCollectResultFromProcessExitCode(waitResult.GetExitCode());
			case WaitReason.Timeout:
				process.Kill();
				return CollectResult.Unknown;
			case WaitReason.Canceled:
				// The process gets up to 5000 ms to finish on its own, and the cancellation handle
				// is left out because it is already signaled and would end the wait at once.
				var waitForCompletionResult = WaitForProcess(process, 5000u, ignoreCancellation: true);
				if (waitForCompletionResult.GetReason() == WaitReason.Timeout)
				{
					// Once the process is killed after the grace period there is no exit code, so
					// the result is Interrupted.
					process.Kill();
					return CollectResult.Interrupted;
				}
				return GetCollectResultFromProcessExitCode(waitForCompletionResult.GetExitCode());
			default:
				throw new InvalidEnumArgumentException("Reason", unchecked((int)waitResult.GetReason()), typeof(WaitReason));
		}
	}

	private CollectResult GetCollectResultFromProcessExitCode(int? exitCode)
	{
		if (!exitCode.HasValue) return CollectResult.Unknown;

		// The exit code is cast directly to CollectResult flags; a value that fails HasMask falls
		// back to Unknown, as does a missing exit code.
		var result = (CollectResult)exitCode.Value;
		if (!result.HasMask()) return CollectResult.Unknown;

		return result;
	}

	/// <summary>
	/// Immutable pair of why a wait ended and, only for Completed, the exit code.
	/// </summary>
	private sealed class WaitOutcome
	{
		private readonly WaitReason reason;
		private readonly int? exitCode;

		public WaitOutcome(WaitReason reason, int? exitCode = null)
		{
			this.reason = reason;
			this.exitCode = exitCode;
		}

		public WaitReason GetReason()
		{
			return reason;
		}

		public int? GetExitCode()
		{
			return exitCode;
		}
	}

	private enum WaitReason
	{
		Completed,
		Canceled,
		Timeout
	}
}
