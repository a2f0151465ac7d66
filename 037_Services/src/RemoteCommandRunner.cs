/*
 * Reads a value from a computer by launching a runner process and collecting the report it writes.
 * ReadRegistryValue picks a GUID-named subfolder of the working directory. CreateReportingString
 * then creates that folder under impersonation, writes any input file and helper files, and builds
 * the argument string. StartLcsRunner launches the runner with the given credentials and returns
 * its exit code, and negative codes become service or access-denied exceptions. On success the
 * report is read through a temporary copy, but if no report appears the runner's temp folder is
 * copied to the logs folder; in either case the GUID folder is deleted afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;

internal sealed class RemoteCommandRunner : IRegistryValueReader
{
	private readonly IApplicationDirectory _applicationDirectory;
	private readonly IFileManager _fileManager;
	private readonly IUserManager _userManager;
	private readonly IProcessLauncher _processStarter;
	/// <summary>
	/// Executable launched for every call, fixed at construction inside the libraries folder.
	/// </summary>
	private readonly string _scriptPath;

	public RemoteCommandRunner(IApplicationDirectory applicationDirectory, IProcessLauncher processStarter, IFileManager fileManager, IUserManager userManager)
	{
		_applicationDirectory = applicationDirectory;
		_processStarter = processStarter;
		_fileManager = fileManager;
		_userManager = userManager;
		_scriptPath = Path.Combine(_applicationDirectory.LibrariesFolder, StringDecoder.GetString(1751746981));
	}

	/// <summary>
	/// Overload with no input file and no reason type.
	/// </summary>
	public string ReadRegistryValue(Credentials credentials, Computer computer, string workingDirectory, Type modelType, int timeout)
	{
		return ReadRegistryValue(credentials, computer, workingDirectory, modelType, timeout, null, null);
	}

	public string ReadRegistryValue(
		Credentials credentials, Computer computer, string workingDirectory, Type modelType, int timeout, string fileName, Type reasonType)
	{
		// Only computes a unique path; the folder itself is created later in
		// CreateReportingString, under impersonation.
		string localPath = CreateWorkingDirectory(workingDirectory);
		try
		{
			// A null reasonType becomes a null name, and that name is only added to the arguments
			// when fileName is also given.
			var args = CreateReportingString(credentials, computer, workingDirectory, modelType.FullName, localPath, timeout, fileName, reasonType == null ? (string)null : reasonType.AssemblyQualifiedName);
			var executionResult = StartLcsRunner(computer, credentials, args);
			// Exit codes -10 and -5 map to the same message as a wait failure, -6 to
			// AccessIsDeniedException, and any other negative code to a ServiceException naming
			// the computer; zero and positive codes go on to read the report.
			if (executionResult < 0)
			{
				if (executionResult == -10 || executionResult == -5)
				{
					throw new ServiceException(ErrorMessages.GetResourceString37());
				}
				if (executionResult == -6)
				{
					throw new AccessIsDeniedException(ErrorMessages.GetResourceString24().AsFormat(computer.GetLogName()));
				}
				throw new ServiceException(ErrorMessages.GetResourceString24().AsFormat(computer.GetLogName()));
			}
			return ReadingReportAndDetachProcessFileLock(credentials, computer, localPath);
		}
		finally
		{
			// Runs even when an exception is thrown, so the GUID folder does not remain after a
			// failure.
			DeleteWorkingDirectory(credentials, localPath);
		}
	}

	private string CreateWorkingDirectory(string workingDirectory)
	{
		var outputFileTempDirectory = Path.Combine(workingDirectory, Guid.NewGuid().ToString());
		return outputFileTempDirectory;
	}

	/// <summary>
	/// For a remote computer, the arguments start with a host prefix and the working directory is
	/// converted with MakeLocalPath; for a local one it is used as is. A timeout of -1 puts the
	/// runner path and model arguments directly on the command line. Any other timeout formats the
	/// timeout with a helper-file path and writes the model arguments to disk through
	/// SaveModelTypeRef.
	/// </summary>
	private string CreateReportingString(
			Credentials credentials,
			Computer computer,
			string workingDirectory,
			string modelTypeFullNameLocal,
			string outputFileTempDirectoryLocal,
			int timeout,
			string fileName,
			string reasonTypeName)
	{
		string args = string.Empty;
		string scriptLocal = workingDirectory;
		// The output path handed to the runner always goes through MakeLocalPath, unlike
		// scriptLocal, which is converted only for remote computers.
		string outFileLocal = Path.Combine(outputFileTempDirectoryLocal.MakeLocalPath(), StringDecoder.GetString(1751746955));
		string modelArgs = StringDecoder.GetString(1751748218) + modelTypeFullNameLocal + StringDecoder.GetString(1751748210) + outFileLocal + StringDecoder.GetString(1751748218);
		if (!computer.IsLocal())
		{
			args = StringDecoder.GetString(1751748200) + computer.HostName + StringDecoder.GetString(1751751331);
			scriptLocal = workingDirectory.MakeLocalPath();
		}
		// Directory and file creation run impersonated when the credentials are not the current
		// user's.
		using (_userManager.ImpersonateIfNotCurrent(credentials))
		{
			try
			{
				_fileManager.CreateDirectory(outputFileTempDirectoryLocal);
				if (fileName != null)
				{
					// The input file uses the same name as the report path read back in
					// ReadingReportAndDetachProcessFileLock, and the reason type argument is
					// appended only in this branch.
					var fileNameLocal = Path.Combine(outputFileTempDirectoryLocal, StringDecoder.GetString(1751746955));
					_fileManager.WriteFile(fileNameLocal, fileName);
					modelArgs = modelArgs + StringDecoder.GetString(1751748199) + reasonTypeName + StringDecoder.GetString(1751748218);
				}
				if (timeout == -1)
				{
					string libFolderName = Path.GetFileName(_applicationDirectory.LibrariesFolder);
					string runnerPath = Path.Combine(scriptLocal, libFolderName, StringDecoder.GetString(1751748190));
					args = args + StringDecoder.GetString(1751748218) + runnerPath + StringDecoder.GetString(1751748159) + modelArgs;
				}
				else
				{
					var outFilNameLocal = Path.GetFileName(outputFileTempDirectoryLocal);
					var outDir = Path.Combine(scriptLocal, outFilNameLocal, StringDecoder.GetString(1751748150));
					args += string.Format(StringDecoder.GetString(1751748133), timeout, outDir);
					SaveModelTypeRef(outputFileTempDirectoryLocal, scriptLocal, outFilNameLocal, modelArgs);

				}
				// Creates the runner's temp subfolder, whose contents MoveTempFilesToLogDirectory
				// copies to the logs folder when no report appears.
				_fileManager.CreateDirectory(GetLcsTempDirPath(outputFileTempDirectoryLocal));
			}
			catch (AleException exception)
			{
				// Wraps any AleException from the file work in an exception whose message names
				// the computer.
				throw Utils.GetExcpetionWithCorrectMessage<AleException>(ErrorMessages.GetResourceString24().AsFormat(computer.GetLogName()), exception);
			}
		}
		return args;
	}

	/// <summary>
	/// Start failures and wait failures are both rethrown as ServiceException, but with different
	/// messages.
	/// </summary>
	private int StartLcsRunner(Computer computer, Credentials credentials, string args)
	{
		var startInfo = CreateStartInfo(credentials, _scriptPath, args);
		using (IProcess process = _processStarter.LaunchProcess(startInfo))
		{
			Logger.Debug(StringDecoder.GetString(1751748106) + args);
			try
			{
				process.Start();
			}
			catch (ServiceException exception)
			{
				throw new ServiceException(ErrorMessages.GetResourceString24().AsFormat(computer.GetLogName()), exception);
			}
			try
			{
				// The limit of 90 is passed to IProcess, which defines its unit.
				int exitCode = process.WaitForExit(90);
				Logger.Debug(string.Format(StringDecoder.GetString(1751748323), StringDecoder.GetString(1751746981), exitCode));
				return exitCode;
			}
			catch (ServiceException exception)
			{
				Logger.Debug(exception.ToString());
				throw new ServiceException(ErrorMessages.GetResourceString37());
			}
		}
	}

	/// <summary>
	/// ProcessStartInfo requires UseShellExecute to be false when UserName is set; domain, user and
	/// password are filled in only for a user other than the current one.
	/// </summary>
	private ProcessStartInfo CreateStartInfo(Credentials credentials, string fileName, string arguments)
	{
		var startInfo = new ProcessStartInfo(fileName, arguments)
		{
			CreateNoWindow = true,
			UseShellExecute = false
		};
		if (!credentials.User.IsCurrent)
		{
			startInfo.Domain = credentials.User.DomainName;
			startInfo.UserName = credentials.User.Name;
			startInfo.Password = credentials.GetSecurePassword();
		}
		return startInfo;
	}

	/// <summary>
	/// Writes two one-line files into the GUID folder: the first holds a path to the second file as
	/// seen from localScript, and the second holds the runner path followed by the model arguments.
	/// </summary>
	private void SaveModelTypeRef(string outputFileTempDirectoryLocal, string localScript, string outFilNameLocal, string modelArguments)
	{
		string libFolderName = Path.GetFileName(_applicationDirectory.LibrariesFolder);
		string textToFile = StringDecoder.GetString(1751748272) + Path.Combine(localScript, outFilNameLocal, StringDecoder.GetString(1751748263)) + StringDecoder.GetString(1751748218);
		SaveTextToFile(outputFileTempDirectoryLocal, textToFile, StringDecoder.GetString(1751748150));
		string runnerPath = Path.Combine(localScript, libFolderName, StringDecoder.GetString(1751748190));
		textToFile = StringDecoder.GetString(1751748245) + runnerPath + StringDecoder.GetString(1751748159) + modelArguments;
		SaveTextToFile(outputFileTempDirectoryLocal, textToFile, StringDecoder.GetString(1751748263));
	}

	private void SaveTextToFile(string directory, string textToFile, string fileNameOnly)
	{
		var filePathWithDirectory = Path.Combine(directory, fileNameOnly);
		_fileManager.WriteFileLines(filePathWithDirectory, new string[] { textToFile });
	}

	/// <summary>
	/// Waits for the report with a limit of 50; if it never appears, the runner's temp files are
	/// kept in the logs folder before a ServiceException is thrown. Read errors are rethrown with a
	/// message naming the computer.
	/// </summary>
	private string ReadingReportAndDetachProcessFileLock(Credentials credentials, Computer computer, string outputFileTempDirectoryLocal)
	{
		var outFileLocal = Path.Combine(outputFileTempDirectoryLocal, StringDecoder.GetString(1751746955));
		using (_userManager.ImpersonateIfNotCurrent(credentials))
		{
			try
			{
				_fileManager.WaitExistingFile(outFileLocal, 50);
			}
			catch (ServiceException)
			{
				MoveTempFilesToLogDirectory(computer, outputFileTempDirectoryLocal);
				throw new ServiceException(ErrorMessages.GetResourceString37());
			}
			try
			{
				return ReadOutFile(outFileLocal);
			}
			catch (AleException exception)
			{
				throw new ServiceException(ErrorMessages.GetResourceString41().AsFormat(computer.GetLogName()), exception);
			}
		}
	}

	private void MoveTempFilesToLogDirectory(Computer computer, string outputFileTempDirectoryLocal)
	{
		// Copies only when the temp folder exists and is not empty; each copy gets its own folder
		// named from the host and the current local time.
		var outputTempDirectoryLocalDirectory = GetLcsTempDirPath(outputFileTempDirectoryLocal);
		if (_fileManager.IsDirectoryExists(outputTempDirectoryLocalDirectory))
		{
			if (!_fileManager.IsDirectoryEmpty(outputTempDirectoryLocalDirectory))
			{
				var destination = Path.Combine(_applicationDirectory.LogsFolder, StringDecoder.GetString(1751748228), StringDecoder.GetString(1751748457) + computer.HostName + StringDecoder.GetString(1751748445) + DateTime.Now.ToExplorerFriendlyFormat());
				_fileManager.Copy(outputTempDirectoryLocalDirectory, destination);
			}
		}
	}

	private string GetLcsTempDirPath(string outputFileTempDirectoryLocal)
	{
		var directory = outputFileTempDirectoryLocal;
		var outputTempDirectoryLocalDirectory = Path.Combine(directory, StringDecoder.GetString(1751748228));
		return outputTempDirectoryLocalDirectory;
	}

	private string ReadOutFile(string filePath)
	{
		// Reads a temporary copy and then deletes it, leaving the report file itself untouched.
		var tempFile = _fileManager.GetTempFileName();
		_fileManager.Copy(filePath, tempFile);
		var result = _fileManager.ReadFile(tempFile);
		_fileManager.Delete(tempFile);
		return result;
	}

	private void DeleteWorkingDirectory(Credentials credentials, string outputFileTempDirectoryLocal)
	{
		using (_userManager.ImpersonateIfNotCurrent(credentials))
		{
			try
			{
				// Deletes the whole GUID folder; failures are only logged at debug level, so
				// cleanup never replaces the caller's result or exception.
				_fileManager.Delete(outputFileTempDirectoryLocal);
			}
			catch (AleException ex)
			{
				var errorMessage = ex.MakeErrorMessage(StringDecoder.GetString(1751751331));
				Logger.Debug(errorMessage);
			}
		}
	}

}
