/*
 * Wraps the Reporting Services SOAP client behind CatalogContext for folder, report and data
 * source creation, lookup, listing, deletion and single-property access. The constructor points
 * the shared _rs client at the ReportService2010 endpoint and sets its credentials, so every later
 * call depends on it having run. Each operation logs its inputs inside a log scope, calls one
 * client method and wraps returned CatalogItem values in CatalogItemHandle objects bound to this
 * proxy. Some SOAP failures are turned into GeneralFaultException, TransientFaultException or
 * UnknownServerErrorException by matching message text, and all others are rethrown unchanged.
 */
using Ellavan.AuditCore.ReportServerTool.ReportService2010;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;

internal sealed class ReportServiceProxy : CatalogContext
{
    /// <summary>
    /// One client instance is shared by all calls; its URL and credentials are set once, in the
    /// constructor.
    /// </summary>
    private readonly ReportServerSoapClient _rs = new ReportServerSoapClient();
    /// <summary>
    /// Stays null unless the three-argument constructor supplies a value; CreateDataSource uses it
    /// to pick how the definition is loaded.
    /// </summary>
    private readonly DataSourceSettings _logger = null;

    public ReportServiceProxy(Uri reportServerUri, NetworkCredential credential)
    {
        // The message is logged only when TryAddProtocol returns false. This step runs before the
        // argument checks, so it happens even when those checks then throw.
        if (!SecurityProtocolHelper.TryAddProtocol(SecurityProtocolType.Tls12))
        {
            Log.LogInfo("Adding Tls12 (Transport Layer Security) into SecurityProtocol settings");
        }

        if (reportServerUri == null)
            throw new ArgumentNullException(nameof(reportServerUri));

        if (credential == null)
            throw new ArgumentNullException(nameof(credential));

        using (new Log.LogScope("Configuring Reporting Services proxy", Log.LogLevel.Info))
        {
            var serviceUrl = BuildReportServerUri(reportServerUri);

            Log.LogInfo("reportServerUri: " + reportServerUri);
            Log.LogInfo("serviceUrl: " + serviceUrl);
            // Only the user name and domain of the credential are logged.
            Log.LogInfo("credential.UserName: " + credential.UserName);
            Log.LogInfo("credential.Domain: " + credential.Domain);

            _rs.SetUrl(serviceUrl.ToString());
            _rs.Credentials = credential;
        }
    }

    /// <summary>
    /// Runs the full two-argument setup first and only then rejects a null logger, so the client is
    /// already configured when that exception is thrown.
    /// </summary>
    public ReportServiceProxy(Uri reportServerUri, NetworkCredential credential, DataSourceSettings logger)
        : this(reportServerUri, credential)
    {
        if (logger == null)
            throw new ArgumentNullException(nameof(logger));

        _logger = logger;
    }

    private static Uri BuildReportServerUri(Uri inputUri)
    {
        var builder = new UriBuilder(inputUri);
        builder.Path = builder.Path.TrimEnd('/');
        builder.Path += "/ReportService2010.asmx";
        builder.Query = "wsdl";
        var reportServerUri = builder.Uri;

        return reportServerUri;
    }


    /// <summary>
    /// Contains is evaluated first, and the regex is only tried when the text is found, because the
    /// &amp;&amp; short-circuits.
    /// </summary>
    private static bool HasExceptionMessageStartingWith(SoapException e, string prefix)
    {
        return e.Message.Contains(prefix) && Regex.Match(e.Message, "(?<!')").Success;
    }

    private static bool HasExceptionMessageContaining(SoapException e, string containing)
    {
        return e.Message.Contains(containing) && Regex.Match(e.Message, "(?!')").Success;
    }

    /// <summary>
    /// Both constant strings are used as regex patterns. The result is true only when the first
    /// message matches and, in addition, either the second message or the literal code text also
    /// matches.
    /// </summary>
    private static bool IsUnknownSoapException(SoapException e)
    {
        const string unknownException1 = "Error executing nonQuery command for installing cache refresh plan.";
        const string unknownException2 = "A severe error occurred on the current command.  The results, if any, should be discarded.";

        var unknownException = (
              Regex.Match(e.Message, unknownException1).Success &&
              (Regex.Match(e.Message, unknownException2).Success || Regex.Match(e.Message, "0x80131904").Success)
            );

        return unknownException;
    }

    /// <summary>
    /// Every warning field is written at error level inside one scope, so the lines group under the
    /// same heading.
    /// </summary>
    private static void Trace(Warning warning)
    {
        const string trace = "Warning from server: ";
        using (new Log.LogScope(trace, Log.LogLevel.Error))
        {
            var warningCode = "Code: " + warning.Code;
            Log.LogError(warningCode);
            var warningObjectName = "path: " + warning.ObjectName;
            Log.LogError(warningObjectName);
            Log.LogError("ObjectType: " + warning.ObjectType);
            Log.LogError("Message: " + warning.Message);
            Log.LogError("Severity: " + warning.Severity);
        }
    }

    /// <summary>
    /// A null array is skipped, so callers can pass the out value straight through even when the
    /// server returned none.
    /// </summary>
    private static void Trace(Warning[] warnings)
    {
        if (null != warnings)
        {
            foreach (var warning in warnings)
            {
                Trace(warning);
            }
        }
    }

    #region Folders

    /// <summary>
    /// The path is split into parent and last segment, and the folder is created under the parent
    /// with no properties.
    /// </summary>
    public CatalogEntry CreateFolder(string newFolderPath)
    {
        if (newFolderPath == null)
            throw new ArgumentNullException(nameof(newFolderPath));

        using (new Log.LogScope())
        {
            Log.LogInfo("path: " + newFolderPath);
            var parentPath = PathUtility.GetParentPath(newFolderPath);

            try
            {
                var catalogItem = _rs.CreateFolder(PathUtility.GetLastSegment(newFolderPath), parentPath, null);
                return new CatalogItemHandle(catalogItem, this);
            }
            catch (SoapException apiException)
            {
                // The full-path check must come before the parent check. For /A/B the parent is
                // /A, so any message naming /A/B also contains /A and would otherwise be treated
                // as transient.
                if (HasExceptionMessageStartingWith(apiException, newFolderPath))
                {
                    throw new GeneralFaultException(apiException.Message, apiException);
                }

                if (HasExceptionMessageContaining(apiException, parentPath))
                {
                    throw new TransientFaultException(apiException.Message, apiException);
                }

                // A bare throw keeps the original SOAP exception and its stack when neither path
                // appears in the message.
                throw;
            }
        }
    }

    #endregion

    #region Reports

    /// <summary>
    /// The report is created under the folder given by definition.Source().Value with overwrite set
    /// to true, sending the definition's contents and properties.
    /// </summary>
    public CatalogEntry CreateReport(ConfigurationFile definition, string name)
    {
        if (definition == null)
            throw new ArgumentNullException(nameof(definition));
        if (name == null)
            throw new ArgumentNullException(nameof(name));

        using (new Log.LogScope())
        {
            Log.LogInfo("reportPath: " + definition.Key());
            Log.LogInfo("name: " + name);
            Log.LogInfo("definition.Length: " + definition.Source().Value);

            Warning[] itemWarnings = null;
            try
            {
                var catalogItem = _rs.CreateCatalogItem(TypeId.Report,
                    definition.Source().Value, name, true, definition.GetContents(), definition.GetProperties(), out itemWarnings);
                // Warnings are traced only on success, because the catch block below does not read
                // itemWarnings.
                Trace(itemWarnings);

                return new CatalogItemHandle(catalogItem, this);
            }
            catch (SoapException apiException)
            {
                // Only the specific server failure pattern is wrapped; any other SOAP fault
                // propagates as is.
                if (IsUnknownSoapException(apiException))
                {
                    throw new UnknownServerErrorException(apiException);
                }

                throw;
            }
        }
    }

    #endregion

    #region DataSources

    /// <summary>
    /// Unlike the folder and report methods, SOAP exceptions here are not translated and reach the
    /// caller unchanged.
    /// </summary>
    public CatalogEntry CreateDataSource(DataSourceDefinitionBuilder definition, string name)
    {
        if (definition == null)
            throw new ArgumentNullException(nameof(definition));
        if (name == null)
            throw new ArgumentNullException(nameof(name));

        using (new Log.LogScope())
        {
            Log.LogInfo("reportPath: " + definition.Key());
            Log.LogInfo("name: " + name);
            Log.LogInfo("definition.Length: " + definition.Source().Value);

            // Without _logger, from the two-argument constructor, the definition loads itself;
            // otherwise it loads from the supplied settings.
            var dataSourceDefinition = (_logger == null) ? definition.Load() : definition.LoadFrom(_logger);
            var catalogItem = _rs.CreateDataSource(definition.Source().Value, name, true,
                dataSourceDefinition, null);

            return new CatalogItemHandle(catalogItem, this);
        }
    }

    #endregion

    /// <summary>
    /// The path is passed straight to the service, with no existence check and no fault
    /// translation.
    /// </summary>
    public void DeleteItem(string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));

        using (new Log.LogScope())
        {
            Log.LogInfo("path: " + path);
            _rs.DeleteItem(path);
        }
    }

    /// <summary>
    /// The search is limited to the parent folder with an exact Name match on the last segment. For
    /// /A/B that means items named "B" under /A.
    /// </summary>
    public CatalogEntry FindItem(string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));

        using (new Log.LogScope())
        {
            Log.LogInfo("path: " + path);
            var parent = PathUtility.GetParentPath(path);
            var name = PathUtility.GetLastSegment(path);
            var condition = new SearchCondition
            {
                Condition = ConditionEnum.Equals,
                ConditionSpecified = true,
                Name = "Name",
                Values = new[] { name }
            };

            var nameCondition = new[] { condition };

            var foundCatalogItems = _rs.FindItems(parent,
                BooleanOperatorEnum.And, null, nameCondition);

            // An empty result means not found, so null is returned instead of throwing.
            if (foundCatalogItems.Length < 1)
            {
                return null;
            }

            // When several items match, only the first one returned by the service is used.
            return new CatalogItemHandle(foundCatalogItems[0], this);
        }
    }

    /// <summary>
    /// This method is an iterator, so nothing in it runs until enumeration begins. The null check,
    /// the logging and the service call are all deferred to the first MoveNext, and the log scope
    /// stays open until enumeration ends or the enumerator is disposed.
    /// </summary>
    public IEnumerable<CatalogEntry> ListChildren(string folderPath,
        bool recursive = true)
    {
        if (folderPath == null)
            throw new ArgumentNullException(nameof(folderPath));

        using (new Log.LogScope())
        {
            Log.LogInfo("folderPath: " + folderPath);
            Log.LogInfo("recursive: " + recursive);
            CatalogItem[] childrenCollection;

            try
            {
                childrenCollection = _rs.ListChildren(folderPath, recursive);
            }
            catch (SoapException ex)
            {
                // A fault whose message contains the folder path is treated as transient, and any
                // other fault is rethrown.
                if (HasExceptionMessageContaining(ex, folderPath))
                {
                    throw new TransientFaultException(ex.Message, ex);
                }

                throw;
            }

            // A null child array yields an empty sequence.
            if (null != childrenCollection)
            {
                foreach (var childObject in childrenCollection)
                {
                    var item = new CatalogItemHandle(childObject, this);
                    yield return item;
                }
            }
        }
    }

    /// <summary>
    /// All three arguments are required, so a null value cannot be written this way; exactly one
    /// property is sent.
    /// </summary>
    public void SetProperty(string path, string name, string value)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));
        if (name == null)
            throw new ArgumentNullException(nameof(name));
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        using (new Log.LogScope())
        {
            Log.LogInfo("path: " + path);
            Log.LogInfo("name: " + name);
            Log.LogInfo("value: " + value);
            var property = new Property { Name = name, Value = value };
            var propertyArray = new[] { property };
            _rs.SetProperties(path, propertyArray);
        }
    }

    /// <summary>
    /// Asks for one property by name. Null is returned when the service sends back no entries,
    /// otherwise the first entry's value.
    /// </summary>
    public string GetProperty(string path, string name)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));
        if (name == null)
            throw new ArgumentNullException(nameof(name));

        using (new Log.LogScope())
        {
            Log.LogInfo("path: " + path);
            Log.LogInfo("name: " + name);
            var property = new Property { Name = name };
            var propertyArray = new[] { property };
            var resultPropertyArray = _rs.GetProperties(path, propertyArray);

            if (resultPropertyArray.Length == 0)
            {
                Log.LogInfo("Found no such property");
                return null;
            }
            else
            {
                Log.LogInfo("value: " + resultPropertyArray[0].Value);
                return resultPropertyArray[0].Value;
            }
        }
    }

}
