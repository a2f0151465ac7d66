/*
 * Resolves the application's folder layout: the current AppDomain base directory without its
 * trailing separator, plus fixed-name subfolders beneath it. Each subfolder path is rebuilt with
 * Path.Combine on every read. Nothing is created or checked on disk.
 */
namespace Ellavan.ALE.Infrastructure.API.Application
{
  using System;
  using System.IO;

  public class ApplicationDirectory : IApplicationDirectory
  {
    public const string LogsFolderName = "Logs";
    public const string ExecutorLogsFolderName = "ExecutorLogs";
    public const string ResultsFolderName = "Results";
    public const string ExaminersFolderName = "Examiners";
    public const string LibrariesFolderName = "Libraries";
    public const string CommonFolderName = "Common";
    private readonly string _applicationDirectory;

    public ApplicationDirectory()
    {
      // Trimming turns a value such as C:\App\ into C:\App. Path.Combine puts the separator back
      // when building each subfolder path.
      this._applicationDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
    }

    public string ApplicationFolder
    {
      get
      {
        return this._applicationDirectory;
      }
    }

    public string LogsFolder
    {
      get
      {
        return Path.Combine(this.ApplicationFolder, LogsFolderName);
      }
    }

    public string ResultsFolder
    {
      get
      {
        return Path.Combine(this.ApplicationFolder, ResultsFolderName);
      }
    }

    public string ExaminersFolder
    {
      get
      {
        return Path.Combine(this.ApplicationFolder, ExaminersFolderName);
      }
    }

    public string LibrariesFolder
    {
      get
      {
        return Path.Combine(this.ApplicationFolder, LibrariesFolderName);
      }
    }

    public string CommonFolder
    {
      get
      {
        return Path.Combine(this.ApplicationFolder, CommonFolderName);
      }
    }
  }
}
