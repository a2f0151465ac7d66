/*
 * Builds a report-server data source definition from an XML file, then optionally replaces its
 * connection and credentials with explicit settings. Load parses the file named by Key() and runs
 * three steps: GetExtension (falls back to a default), GetConnectString (required) and
 * ApplyCredentials (chooses the retrieval mode). LoadFrom always calls Load first, so the file
 * must exist and hold a connection string even though that string is then overwritten.
 * GetProductName supplies the application name written into that connection string.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

internal sealed class DataSourceDefinitionBuilder : NamedReference, DataSourceModel, ICatalogItemAccessor
{
    /// <summary>
    /// Hands the file name to the base along with an encoded form of the same name; Load later
    /// reads the file through Key().
    /// </summary>
    public DataSourceDefinitionBuilder(string fileName)
        : base(fileName, DirectoryPath.CreateEncoded(fileName))
    {
    }

    /// <summary>
    /// Returns the text of the node the resolved query selects, or a fixed default string when no
    /// such node exists, so a definition always gets an extension.
    /// </summary>
    private static string GetExtension(XmlDocument document)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851569057), Log.LogLevel.Debug))
        {
            Log.LogInfo((object)StringResolver.GetString(-1851569039));
            XmlNode node = document.SelectSingleNode(StringResolver.GetString(-1851569114));
            if (node == null)
            {
                Log.LogInfo((object)StringResolver.GetString(-1851568659));
                return StringResolver.GetString(-1851568709);
            }
            Log.LogInfo((object)(StringResolver.GetString(-1851568719) + node.Value));
            return node.Value;
        }
    }

    /// <summary>
    /// Unlike the extension, a missing connection string is fatal: it throws
    /// InvalidOperationException and Load returns nothing.
    /// </summary>
    private static string GetConnectString(XmlDocument document)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851568826), Log.LogLevel.Debug))
        {
            Log.LogInfo((object)StringResolver.GetString(-1851568880));
            XmlNode node = document.SelectSingleNode(StringResolver.GetString(-1851568443));
            if (node == null)
            {
                throw new InvalidOperationException(StringResolver.GetString(-1851568508));
            }
            Log.LogInfo((object)StringResolver.GetString(-1851568479));
            return node.Value;
        }
    }

    private static void ApplyCredentials(DataSourceDefinition definition, XmlDocument document)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851568528), Log.LogLevel.Debug))
        {
            // Starts from None so that a file with neither credential node yields no stored or
            // prompted credentials.
            definition.CredentialRetrieval = CredentialRetrievalEnum.None;
            Log.LogInfo((object)StringResolver.GetString(-1851568592));
            Log.LogInfo((object)StringResolver.GetString(-1851568188));
            Log.LogInfo((object)StringResolver.GetString(-1851568241));
            XmlNode node = document.SelectSingleNode(StringResolver.GetString(-1851568273));
            if (node == null)
            {
                Log.LogInfo((object)StringResolver.GetString(-1851568329));
            }
            else
            {
                // The node's text becomes the prompt shown to the user.
                definition.CredentialRetrieval = CredentialRetrievalEnum.Prompt;
                definition.Prompt = node.Value;
                Log.LogInfo((object)(StringResolver.GetString(-1851569979) + definition.Prompt));
            }

            Log.LogInfo((object)StringResolver.GetString(-1851570020));
            Log.LogInfo((object)StringResolver.GetString(-1851570009));
            node = document.SelectSingleNode(StringResolver.GetString(-1851570133));
            if (node == null)
            {
                Log.LogInfo((object)StringResolver.GetString(-1851569689));
            }
            else if (bool.Parse(node.Value))
            {
                // Runs after the prompt check, so a true value overrides Prompt with Integrated,
                // though the prompt text stays set on the definition. bool.Parse accepts only
                // "true" or "false" (any case, surrounding whitespace allowed) and throws
                // FormatException otherwise, which aborts Load.
                Log.LogInfo((object)StringResolver.GetString(-1851569739));
                definition.CredentialRetrieval = CredentialRetrievalEnum.Integrated;
                definition.WindowsCredentials = true;
            }
            else
            {
                Log.LogInfo((object)StringResolver.GetString(-1851569844));
            }
        }
    }

    public DataSourceDefinition Load()
    {
        using (new Log.LogScope(StringResolver.GetString(-1851569889), Log.LogLevel.Debug))
        {
            Log.LogInfo((object)(StringResolver.GetString(-1851569869) + Key()));
            XmlDocument document = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched
            // while loading.
            document.XmlResolver = null;
            document.Load(Key());
            DataSourceDefinition definition = new DataSourceDefinition();
            definition.Extension = GetExtension(document);
            definition.ConnectString = GetConnectString(document);
            ApplyCredentials(definition, document);
            return definition;
        }
    }

    public DataSourceDefinition LoadFrom(DataSourceSettings settings)
    {
        if (settings == null)
        {
            throw new ArgumentNullException(StringResolver.GetString(-1851569884));
        }
        // The file is still parsed and validated here; its extension and prompt survive, while the
        // connect string and credential fields below are replaced.
        DataSourceDefinition definition = Load();
        using (new Log.LogScope(StringResolver.GetString(-1851569445), Log.LogLevel.Debug))
        {
            // For example, server "srv" and catalog "db" produce "Data Source=srv;Initial
            // Catalog=db;Application Name=<product name>".
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = settings.DataSource();
            builder.InitialCatalog = settings.InitialCatalog();
            builder.ApplicationName = GetProductName();
            definition.WindowsCredentials = settings.WindowsCredentials();
            definition.UserName = settings.UserName();
            definition.Password = settings.Password();
            // Store replaces whatever mode the file chose, so the user name and password from
            // settings are the credentials saved with the data source.
            definition.CredentialRetrieval = CredentialRetrievalEnum.Store;
            definition.ConnectString = builder.ToString();
        }
        return definition;
    }

    /// <summary>
    /// Reads ProductName from the file version resource of the assembly running this code; the
    /// result is null if that resource has no product name.
    /// </summary>
    public static string GetProductName()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
        return versionInfo.ProductName;
    }
}
