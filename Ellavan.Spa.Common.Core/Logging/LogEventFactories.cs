using System;

namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>
    /// Builds the health-log entries the shared helpers write when a data set or persistent
    /// collection cannot be read or written, or temporary data cannot be deleted.
    /// </summary>
    public interface ILogEventFactory : IDataSetReaderLogEventFactory, IDeleteRepoTempLogEventFactory
    {
        LogEventInfo GetLoadCollectionError(string collectionName, string error);

        LogEventInfo GetSaveCollectionError(string collectionName, string error);
    }

    public interface IDataSetReaderLogEventFactory
    {
        LogEventInfo GetOpenReaderError(string error);

        LogEventInfo GetLoadRecordError(string error);
    }

    public interface IDeleteRepoTempLogEventFactory
    {
        LogEventInfo CannotDeleteTemporaryDataEvent(string error);
    }

    public interface IConfigSynchronizerLogEventFactory
    {
        LogEventInfo GetAddItemError(string itemName, string errorMsg);

        LogEventInfo GetRemoveItemError(string itemName, string errorMsg);

        LogEventInfo GetUpgradeItemError(string itemName, string errorMsg);

        LogEventInfo GetValidateItemError(string itemName, string errorMsg);

        LogEventInfo GetDuplicateItemWarning(string itemName);
    }

    public interface IEmailSenderLogEventFactory
    {
        LogEventInfo GetSendEmailError(string recepient, string error);

        LogEventInfo GetSendEmailUnexpectedError(string error);
    }

    public interface IStateInTimeLogEventFactory
    {
        int[] GetSpecialInsertionStringIds();

        LogEventInfo GetCommonError(string error);

        LogEventInfo GetCommonWarning(string warning);

        LogEventInfo GetContainerError(string error);

        LogEventInfo GetContainerWarning(string warning);

        LogEventInfo GetItemError(string error);

        LogEventInfo GetItemWarning(string warning);

        LogEventInfo GetItemCollectError(string error);

        LogEventInfo GetItemCollectFailed(string error);

        LogEventInfo GetItemCollectWarning(string error);

        LogEventInfo GetContainerImportHistoricalSessionError(DateTime session, string error);

        LogEventInfo GetItemImportHistoricalSessionWarning(DateTime session, string warning);

        LogEventInfo GetItemImportHistoricalSessionError(DateTime session, string error);
    }
}
