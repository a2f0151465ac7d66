/*
 * Builds a data classification receiver from configuration, or returns null when classification is
 * off for search, has no host or user name, or no classifier service can be made. Before building,
 * it prepares an SQLite temp folder once per policy instance. It then picks a REST or CL API
 * classifier service and adapts it with Convert2To3 to INdcService3. Finally it hands the service
 * to the receiver together with a per-container storage path.
 */
using System;
using System.IO;
using System.Net;
using Common.Logging;

using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Common.DcLib.Ndc;
using Ellavan.Common.DcLib.SQLiteWrappers;
using Ellavan.O365.Spa.DcLib.Ndc;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.O365.Spa.Core;

internal sealed class DcReceiverCreationPolicy
    : IContextCreationPolicy<DcReceiver, IDataClassificationConfiguration>
{
    private static readonly ILog Log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Logger named for DcReceiver; it is passed through an adapter to the receiver and to both
    /// service types, so their output appears under that name.
    /// </summary>
    private static readonly ILog ReceiverLog = LogManager.GetLogger<DcReceiver>();

    private readonly string _uniqueId;
    /// <summary>
    /// Stays true until PrepareTemp has finished once; after that PrepareTemp returns at once.
    /// </summary>
    private bool _firstCleaning = true;
    /// <summary>
    /// Set after the old temp folder is deleted, so leftovers are removed at most once per
    /// instance.
    /// </summary>
    private bool _createDirOfTemp;

    public DcReceiverCreationPolicy(string uniqueId)
    {
        // The id must be non-empty because it names both the receiver storage path and the SQLite
        // temp subfolder.
        _uniqueId = Throw.IfNullOrEmptyElseReturn(uniqueId, "uniqueId");
    }

    public DcReceiver Create(IDataClassificationConfiguration configuration)
    {
        Throw.IfNullElseReturn(configuration, "configuration");

        // Any failed check gives null rather than an exception, so callers must treat null as "no
        // receiver".
        if (!configuration.ClassifierConfiguration.Enabled
            || !configuration.ClassifierConfiguration.EnabledForSearch
            || string.IsNullOrEmpty(configuration.ClassifierConfiguration.Host)
            || string.IsNullOrEmpty(configuration.ClassifierConfiguration.UserName))
            return null;

        var receiverTempDir
            = ProductConfigurationHelper.GetContainerNdcStoragePath(ProductInfo.Get(), _uniqueId);
        Log.Info("Temp path for receiver: " + receiverTempDir);

        // Runs before the service is chosen, so temp setup happens even when Create later returns
        // null.
        PrepareTemp();

        INdcService3<Document, Ellavan.Common.DcLib.Ndc.ContainerStat> ndcService
            = configuration.ClassifierConfiguration.UseRestApi
                ? CreateNdcRestApiService(configuration)
                : CreateNdcClApiService();

        // Only the REST path can give null here, when no server URL is configured.
        if (ndcService == null)
            return null;

        return new DcReceiver(ndcService, receiverTempDir, configuration.DcReceiverConfiguration,
            AdapterFactory.Create(ReceiverLog));
    }

    private static INdcService3<Document, Ellavan.Common.DcLib.Ndc.ContainerStat> CreateNdcRestApiService(
        IDataClassificationConfiguration configuration)
    {
        if (string.IsNullOrEmpty(configuration.RestApiConfiguration.ServerUrl))
            return null;

        // The domain is used only when it is non-empty; for example, an empty Domain gives a
        // credential with just the account and password.
        var networkCredential
            = string.IsNullOrEmpty(configuration.RestApiConfiguration.Domain)
                ? new NetworkCredential(configuration.RestApiConfiguration.Account,
                    configuration.RestApiConfiguration.Password)
                : new NetworkCredential(configuration.RestApiConfiguration.Account,
                    configuration.RestApiConfiguration.Password, configuration.RestApiConfiguration.Domain);

        return NdcSvcConverter<Document, Ellavan.Common.DcLib.Ndc.ContainerStat>.Convert2To3(
            new NdcRestApiService2(
                new Ellavan.Common.DcLib.Ndc.RestApi.NdcConnection(
                    new Ellavan.Common.DcLib.Ndc.RestApi.NdcConnectionSettings(
                        configuration.RestApiConfiguration.ServerUrl,
                        networkCredential)), AdapterFactory.Create(ReceiverLog)));
    }

    private static INdcService3<Document, Ellavan.Common.DcLib.Ndc.ContainerStat> CreateNdcClApiService()
    {
        return NdcSvcConverter<Document, Ellavan.Common.DcLib.Ndc.ContainerStat>.Convert2To3(
            new Ellavan.O365.Spa.DcLib.Ndc.ClApi.NdcClApiSpService2(
                new Ellavan.Common.DcLib.Ndc.ClApi.NdcConnection(
                    new Ellavan.Common.DcLib.Ndc.ClApi.NdcConnectionSettings(ProductInfo.SpoAuditSystemId)),
                AdapterFactory.Create(ReceiverLog)));
    }

    private void PrepareTemp()
    {
        if (!_firstCleaning)
            return;

        var sqliteTemp = ProductConfigurationHelper.GetSQLiteTempPath(ProductInfo.Get());
        // This subfolder of the SQLite temp path differs from the storage path that Create passes
        // to the receiver.
        var receiverTempDir = Path.Combine(sqliteTemp, _uniqueId);

        if (!_createDirOfTemp)
        {
            // Clears files left by earlier runs; DeleteDirectoryIfExists logs deletion errors
            // instead of throwing, so preparation goes on.
            DeleteDirectoryIfExists(receiverTempDir);
            _createDirOfTemp = true;
        }

        CreateDirIfNotExists(sqliteTemp);
        CreateDirIfNotExists(receiverTempDir);

        // Called only after both folders exist.
        SQLiteGlobals.SetTempDir(receiverTempDir);

        // Cleared only after every step succeeds; if creating a folder throws, the next Create
        // repeats the whole preparation.
        _firstCleaning = false;
    }

    private void CreateDirIfNotExists(string dirPath)
    {
        if (Directory.Exists(dirPath))
            return;

        Directory.CreateDirectory(dirPath);
    }

    public static void DeleteDirectoryIfExists(string directoryPath)
    {
        try
        {
            if (Directory.Exists(directoryPath))
                FileUtils.DeleteDirectory(directoryPath, true);
        }
        catch (Exception ex)
        {
            // Every exception is swallowed and logged as a warning, so a locked or missing folder
            // never stops receiver creation.
            Log.Warn("Unexpected exception caused by cleanup old exceptions storage at " + directoryPath + " path.",
                ex);
        }
    }
}
