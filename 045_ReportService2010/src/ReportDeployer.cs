/*
 * Deploys a local folder tree into a report server catalog as one command-line task. The
 * constructor builds the server connection from the base options and registers every option group
 * with the base. GetCount logs the settings, opens the catalog, makes sure the target folder
 * exists, then applies the local tree to it. It returns 0 on success and 1 when the error handler
 * absorbs a failure; failures the handler does not accept are rethrown.
 */
using System;
using System.Diagnostics;

internal sealed class ReportDeployer : TaskBase
{
    private readonly ServerConnection connection;
    private readonly ToolOptions toolOptions = new ToolOptions();
    private readonly CatalogSettings settings = new CatalogSettings();

    public ReportDeployer() : base(StringResolver.GetString(-1851560583), StringResolver.GetString(-1851560596))
    {
        // Built from the option values available at construction and registered with the other
        // option groups.
        connection = new ServerConnection(options.serverUrl, options.serverCredentials);
        Register(options);
        Register(toolOptions);
        Register(writer);
        Register(connection);
        Register(settings);
    }

    public override int GetCount()
    {
        using (OpenSection())
        using (new Log.LogScope(StringResolver.GetString(-1851560703), Log.LogLevel.Debug))
        {
            // Created before the try block so the catch can use the configured propagation mode to
            // decide between rethrowing and returning 1.
            ErrorHandler errorHandler = new ErrorHandler(settings.propagationMode.GetValue(), EventLogWriter.EventId.ReportDeploymentFailed, ResourceStrings.GetMessage03());
            try
            {
                Log.LogInfo((object)(StringResolver.GetString(-1851560653) + settings.displayName.GetValue()));
                Log.LogInfo((object)(StringResolver.GetString(-1851560668) + settings.description.GetValue()));
                Log.LogInfo((object)(StringResolver.GetString(-1851569492) + settings.isHidden.GetValue().ToString()));
                Log.LogInfo((object)(StringResolver.GetString(-1851560229) + settings.isEnabled.GetValue().ToString()));
                Log.LogInfo((object)(StringResolver.GetString(-1851560205) + settings.propagationMode.GetValue().ToString()));
                RegisterEventSources();

                CatalogContext context = writer.OpenCatalog(connection.GetService());
                // The displayName setting is read as a local path and made absolute against the
                // current directory.
                string localPath = System.IO.Path.GetFullPath(settings.displayName.GetValue());
                // Trailing slashes are dropped, so "/Reports/" becomes "/Reports", and "/" on its
                // own becomes an empty string.
                string folderPath = settings.description.GetValue().TrimEnd('/');
                // The target folder is created first, and the node is then applied to a folder
                // object for that same path.
                CatalogFolder.CreateFolder(context, folderPath);

                FolderNode node = new FolderNode(localPath, settings.isHidden.GetValue(), settings.isInherited.GetValue(), settings.propagationMode.GetValue());
                CatalogFolder folder = new CatalogFolder(context, folderPath, settings.isHidden.GetValue());
                node.Apply(folder, settings.isEnabled.GetValue());
            }
            catch (Exception ex)
            {
                Log.LogDebug(new object[] { StringResolver.GetString(-1851560898), ex });
                if (!errorHandler.HandleException(ex, Array.Empty<object>()))
                {
                    throw;
                }
                return 1;
            }
        }
        return 0;
    }

    private void RegisterEventSources()
    {
        // An event log source is added only when the verbose option is set.
        if (toolOptions.verbose.GetValue())
        {
            EventLogWriter.Sources.Add(new EventLogWriter.EventLogSource(toolOptions.defaultName.GetValue(), toolOptions.defaultPath.GetValue()));
        }
    }

    /// <summary>
    /// Describes an Error entry in the General category under the report-deployment-failure id.
    /// </summary>
    private static EventLogWriter.EventDefinition CreateFailureEvent()
    {
        return new EventLogWriter.EventDefinition(EventLogWriter.EventCategory.General, EventLogWriter.EventId.ReportDeploymentFailed, EventLogEntryType.Error);
    }
}
