/*
 * Wraps the System.IO file and directory calls the application uses: temp names, copying, moving,
 * deleting, existence checks, listing, timestamps, text reading and writing, and opening with the
 * shell. Most methods catch SystemException from the framework call and rethrow the result of
 * Utils.GetExcpetionWithCorrectMessage<IOException> with a resource-formatted message carrying the
 * path, keeping the original exception attached. Delete goes through the private Retry helper.
 * WaitExistingFile polls until a file exists and its access rules can be read. The class keeps no
 * state, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;

using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Services;

internal sealed class FileManager : IFileManager
{
    public string GetTempFileName()
    {
        try
        {
            // Reads the machine-level TEMP variable, not the user's. If it is unset, path is null,
            // Path.Combine throws ArgumentNullException, and the catch turns that into a
            // ServiceException. Only a random name is built and no file is created.
            var path = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
            return Path.Combine(path, Path.GetRandomFileName());
        }
        catch (SystemException)
        {
            throw new ServiceException(ResourceStrings.GetErrorMessage().AsFormat("TEMP"));
        }
    }

    public void Copy(string source, string destination)
    {
        try
        {
            if (File.Exists(source))
            {
                // With no overwrite flag, copying onto an existing file throws and gets wrapped
                // below.
                File.Copy(source, destination);
            }
            else if (Directory.Exists(source))
            {
                // A directory copy first makes the destination root, then rebuilds the whole
                // subtree before any file is copied, so each target folder exists when its files
                // arrive.
                Directory.CreateDirectory(destination);
                var subDirs = Directory.GetDirectories(source, "*", SearchOption.AllDirectories);

                for (var i = 0; i < subDirs.Length; i++)
                {
                    // Each subdirectory's target path is built by swapping the source prefix for
                    // the destination, e.g. "C:\a\x" copied to "D:\b" becomes "D:\b\x".
                    Directory.CreateDirectory(subDirs[i].Replace(source, destination));
                }

                subDirs = Directory.GetFiles(source, "*", SearchOption.AllDirectories);

                for (var i = 0; i < subDirs.Length; i++)
                {
                    var dirName = subDirs[i];
                    // Files inside a directory copy overwrite existing targets, unlike the
                    // single-file branch above.
                    File.Copy(dirName, dirName.Replace(source, destination), true);
                }
            }
            else
            {
                throw new ServiceException(ResourceStrings.GetWarningMessage().AsFormat(source));
            }
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetDefaultMessage().AsFormat(source, destination), ex);
        }
    }

    public void Move(string source, string destination)
    {
        try
        {
            if (File.Exists(source))
            {
                File.Move(source, destination);
            }
            else
            {
                throw new ServiceException(ResourceStrings.GetWarningMessage().AsFormat(source));
            }
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetDefaultMessage().AsFormat(source, destination), ex);
        }
    }

    public void CreateDirectory(string path)
    {
        try
        {
            Directory.CreateDirectory(path);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetErrorMessage().AsFormat(path), ex);
        }
    }

    public void Delete(string path)
    {
        try
        {
            // Gives the delete up to three attempts one second apart. A path that is neither a
            // file nor a directory is a silent no-op.
            Retry(
                () =>
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        else if (Directory.Exists(path))
                        {
                            Directory.Delete(path, true);
                        }
                    },
                3);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetCaptionText().AsFormat(path), ex);
        }
    }

    public bool IsDirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    public bool IsFileExists(string path)
    {
        return File.Exists(path);
    }

    public void WaitExistingFile(string path, int limitSeconds)
    {
        // The sleep comes before each check, so even a file that is already there costs at least
        // one second. With limitSeconds 5 there are at most five checks over about five seconds.
        // With zero or less it throws at once.
        for (var i = 0; i < limitSeconds; ++i)
        {
            Thread.Sleep(1000);

            if (File.Exists(path))
            {
                try
                {
                    // A file that exists but whose access rules cannot yet be read counts as not
                    // ready, and the loop keeps waiting.
                    File.GetAccessControl(path, AccessControlSections.Access);
                }
                catch (SystemException)
                {
                    continue;
                }

                return;
            }
        }

        throw new ServiceException(ResourceStrings.GetHeaderText().AsFormat(path));
    }

    public string[] GetFiles(string path)
    {
        // A missing directory yields an empty array instead of an error. Only top-level entries
        // are returned.
        if (!Directory.Exists(path))
        {
            return new string[0];
        }

        try
        {
            return Directory.GetFiles(path);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetPromptMessage().AsFormat(path), ex);
        }
    }

    public string[] GetFolders(string path)
    {
        if (!Directory.Exists(path))
        {
            return new string[0];
        }

        try
        {
            return Directory.GetDirectories(path);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetTitleMessage().AsFormat(path), ex);
        }
    }

    public DateTime GetLastWriteTimeUtc(string path)
    {
        try
        {
            // Anything that is not an existing directory is treated as a file. For a path that
            // does not exist, File.GetLastWriteTimeUtc returns a placeholder date rather than
            // throwing.
            return Directory.Exists(path) ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetInfoMessage().AsFormat(path), ex);
        }
    }

    public DateTime GetCreationTimeUtc(string path)
    {
        try
        {
            return Directory.Exists(path) ? Directory.GetCreationTimeUtc(path) : File.GetCreationTimeUtc(path);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetInfoMessage().AsFormat(path), ex);
        }
    }

    public string ReadFile(string path)
    {
        try
        {
            return File.ReadAllText(path);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetLabelText().AsFormat(path), ex);
        }
    }

    public IEnumerable<string> ReadFileLines(string path)
    {
        try
        {
            // File.ReadLines reads lazily as the caller enumerates, after this method has
            // returned.
            return File.ReadLines(path);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetLabelText().AsFormat(path), ex);
        }
    }

    public void WriteFileLines(string path, IEnumerable<string> lines)
    {
        try
        {
            // The sequence is turned into an array before File.WriteAllLines is called, so it is
            // fully enumerated before writing.
            File.WriteAllLines(path, lines.ToArray());
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetDetailText().AsFormat(path), ex);
        }
    }

    public void WriteFile(string path, string data)
    {
        try
        {
            File.WriteAllText(path, data);
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<IOException>(ResourceStrings.GetDetailText().AsFormat(path), ex);
        }
    }

    public void Open(string path)
    {
        try
        {
            // Process.Start opens the path with its associated program. Only Win32Exception is
            // turned into a ServiceException; other exceptions pass through unchanged.
            Process.Start(path);
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            throw new ServiceException(ResourceStrings.GetFooterText().AsFormat(path), ex);
        }
    }

    /// <summary>
    /// Runs the action until it succeeds, catching every exception type. With retryCount 3,
    /// failures on attempts 1 and 2 each wait one second, and a third failure is rethrown with its
    /// original stack.
    /// </summary>
    private static void Retry(Action action, int retryCount)
    {
        var attempt = 0;

        while (true)
        {
            try
            {
                attempt++;
                action();
                break;
            }
            catch
            {
                if (attempt < retryCount)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                throw;
            }
        }
    }
}
