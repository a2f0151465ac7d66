/*
 * Prepares and removes the per-host folder that examiners run from on a target Windows computer.
 * ResolvePath derives the folder from the shared temp folder. Unless that folder is the running
 * application's own folder, it recreates it and copies the local libraries and examiners folders
 * into it through IFileManager. RemoveValue deletes such a folder and makes the same exception for
 * the application folder.
 */
using System;
using System.IO;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;

internal sealed class RemoteDeploymentManager : IPathResolver
{
    private readonly IApplicationDirectory _localAppDirectory;
    private readonly IFileManager _fileManager;
    private readonly IEnvironment _environment;

    public RemoteDeploymentManager(IApplicationDirectory application, IFileManager fileManager, IEnvironment environment)
    {
        _localAppDirectory = application;
        _fileManager = fileManager;
		_environment = environment;
    }

	#region IPathResolver implementation

    public string ResolvePath(Computer server, string sharedTempFolder)
    {
	    string folder = DefineServerExaminerFolder(server, sharedTempFolder);		    

		// When the folder is the running application's own folder, nothing is deleted or copied,
		// which keeps the live installation from being wiped.
		if (_localAppDirectory.ApplicationFolder.IsEqual(folder) == false)
		{
			try
			{
				_fileManager.Delete(folder);
				_fileManager.CreateDirectory(folder);

				CopyTo(_localAppDirectory.LibrariesFolder, folder);
				CopyTo(_localAppDirectory.ExaminersFolder, folder);
			}
            catch (AleException ex)
            {
				// File errors are rethrown as an AleException whose message is formatted with the
				// server's log name.
				throw Utils.GetExcpetionWithCorrectMessage<AleException>(ErrorMessages.GetResourceString42().AsFormat(server.GetLogName()), ex);
            }
        }

		return folder;
    }


    public void RemoveValue(string examinerServerPath)
    {	        
		if (_fileManager.IsDirectoryExists(examinerServerPath) && _localAppDirectory.ApplicationFolder.IsEqual(examinerServerPath) == false)
		{
			try
			{
				_fileManager.Delete(examinerServerPath);
			}
			catch (AleException ex)
			{
				// Deletion failures are only logged at debug level and are not rethrown.
				string message = ex.MakeErrorMessage("Error while delete Examiner directory");

				Logger.Debug(message);					
			}
		}
	}

	#endregion


	private string DefineServerExaminerFolder(Computer computer, string appTempDirectory)
    {
		//Computer could not be null because we already use it
	    if (computer.IsNonWindows())
	    {
			throw new ArgumentException("IExaminerDirectory can not be created for NonWindows OS");
	    }

	    const string folderName = "AleExaminer";

	    string tempDirectory = Path.Combine(appTempDirectory, folderName);

	    string appFolder;

	    // Example: shared temp C:\Temp and this machine's host name SRV1 give
	    // C:\Temp\AleExaminer\SRV1. The remote branch builds the same path and then converts it
	    // with MakeRemotePath for the target's host name.
	    if (computer.IsLocal())
	    {
		    //We check if Examiner shares environment with application. It happens when examiner started as local examiner
		    appFolder = Path.GetDirectoryName(_localAppDirectory.ApplicationFolder)?.IsEqual(tempDirectory) == true
			    ? _localAppDirectory.ApplicationFolder
			    : Path.Combine(tempDirectory, "{0}".AsFormat(_environment.HostName));
	    }
	    else
	    {
			//Because all Examiner server have single app temp folder local app temp folder does not have effecto
			appFolder = Path.Combine(tempDirectory, "{0}".AsFormat(_environment.HostName));
		    appFolder = appFolder.MakeRemotePath(computer.HostName);
	    }

	    return appFolder;
    }


    private void CopyTo(string sourceFolder, string targetFolder)
    {
	    // The source folder keeps its last name segment under the target, so a Libraries source
	    // lands in folder\Libraries.
	    string folderName = Path.GetFileName(sourceFolder);
	    string destinationPath = Path.Combine(targetFolder, folderName);

	    _fileManager.Copy(sourceFolder, destinationPath);
    }


}
