/*
 * Command-line entry point that builds a transfer object for the component type named in the first
 * argument and writes it, serialized, into the file named by the second argument. It first sets a
 * per-session log name from that file's folder, then bootstraps a container with the folders from
 * ApplicationFolders and resolves the serializer, transfer object provider and file manager from
 * it. When a third argument names a type, the file is first read and deserialized as that type,
 * and the result is passed on as the reader argument; the same file is then overwritten with the
 * output. Any failure goes to the error reporter with the Logs folder and is rethrown only when
 * reporting returns false.
 */
using System;
using Castle.MicroKernel.Registration;
using Ellavan.ALE;
using Ellavan.ALE.Infrastructure.API.Application;
using Castle.Windsor;


/// <summary>
/// Supplies the folder paths the bootstrapper needs; ResultsFolder and CommonFolder are not
/// supported and throw NotSupportedException when read.
/// </summary>
internal sealed class ApplicationFolders : IApplicationDirectory
{
    private readonly string m_ApplicationFolder;
    private readonly string m_LibrariesFolder;
    public ApplicationFolders()
    {
        ApplicationDirectory appDir = new ApplicationDirectory();
        // Resolves one level above the directory reported by ApplicationDirectory, so Logs and
        // Examiners are looked up as siblings of that directory (the Libraries folder the
        // executor is deployed in) rather than inside it.
        m_LibrariesFolder = appDir.ApplicationFolder;
        m_ApplicationFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(appDir.ApplicationFolder, ".."));
    }

    public string ApplicationFolder { get { return m_ApplicationFolder; } }

    public string LogsFolder { get { return System.IO.Path.Combine(ApplicationFolder, "Logs"); } }

    public string ResultsFolder { get { throw new NotSupportedException(); } }

    public string ExaminersFolder { get { return System.IO.Path.Combine(ApplicationFolder, ApplicationDirectory.ExaminersFolderName); } }

    public string LibrariesFolder { get { return m_LibrariesFolder; } }

    public string CommonFolder { get { throw new NotSupportedException(); } }
}

public sealed class Program
{
    private static void Main(string[] args)
    {
        // Only the component type name and the file path are required; a third argument, the input
        // type name, is optional.
        if (args.Length < 2)
            throw new ArgumentException("Invalid number of parameters passed");

        string methodName = args[0];
        string filePath = args[1];

        // Runs before the bootstrapper is created, so ALE_LOG_NAME is already set for every later
        // step.
        SetLogNameEnvironmentVariable(filePath);

        // Created outside the try block so the catch block can still read LogsFolder.
        ApplicationFolders appDir = new ApplicationFolders();
        try
        {
            using (var bootstrapper = new Bootstrapper(appDir))
            {
                bootstrapper.Bootstrap();

                var container = bootstrapper.Container;

                var serializer = container.Resolve<Ellavan.ALE.Infrastructure.API.Services.ISerializer>();
                var transferObjectProvider = container.Resolve<ITransferObjectProvider>();
                var fileManager = container.Resolve<Ellavan.ALE.Infrastructure.API.Services.IFileManager>();
                object transferObj;

                if (args.Length > 2)
                {
                    // The file has to exist only when there is an input to read; without a third
                    // argument it is only written.
                    if (!System.IO.File.Exists(filePath))
                        throw new ArgumentException("Path does not exist");

                    string argTypeName = args[2];
                    // Type.GetType searches only the calling assembly and mscorlib unless the name
                    // is assembly-qualified, unlike the component type name, which is looked up
                    // across all loaded assemblies.
                    Type argType = Type.GetType(argTypeName);
                    if (argType == null)
                        throw new ArgumentException("Passed type argument is not determined: " + argTypeName);

                    object methodArg = serializer.Deserialize(fileManager.ReadFile(filePath), argType);
                    transferObj = transferObjectProvider.GetTransferObject(methodName, methodArg);
                }
                else
                    transferObj = transferObjectProvider.GetTransferObject(methodName);

                // The output, including any error recorded in the transfer object, replaces the
                // input that was read from the same file.
                string argJson = serializer.Serialize(transferObj);
                fileManager.WriteFile(filePath, argJson);
            }
        }
        #pragma warning disable CA1031
        catch (Exception ex)
        #pragma warning restore CA1031
        {
            // A bare throw keeps the original stack trace when the reporter does not handle the
            // exception.
            if (!Ellavan.ALE.Infrastructure.API.Logging.ErrorReporter.Report(ex, appDir.LogsFolder))
                throw;
        }
    }

    private static void SetLogNameEnvironmentVariable(string argsFilePath)
    {
        // For "C:\Sessions\abc123\args.json" the folder is "C:\Sessions\abc123" and the session id
        // becomes "abc123"; for a bare "args.json" the folder is empty and "DEFAULT" is used.
        string argsFolder = System.IO.Path.GetDirectoryName(argsFilePath);
        string sessionId;
        if (!string.IsNullOrEmpty(argsFolder))
            sessionId = System.IO.Path.GetFileName(argsFolder);
        else
            sessionId = "DEFAULT";  //name of log file for this session

        Environment.SetEnvironmentVariable("ALE_LOG_NAME", sessionId);
    }
}
