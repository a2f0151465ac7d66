using System.Resources;

namespace PrivaLio
{
    /// <summary>
    /// Reads the texts of Resource.resx.
    /// </summary>
    internal static class Resource
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PrivaLio.Resource", typeof(Resource).Assembly);

        internal static string DBSaver_ADTotalNumberOfRecordsFound
        {
            get { return resourceManager.GetString("DBSaver_ADTotalNumberOfRecordsFound"); }
        }

        internal static string DBSaver_ActivityTimeStr
        {
            get { return resourceManager.GetString("DBSaver_ActivityTimeStr"); }
        }

        internal static string DBSaver_ActivityTypeStr
        {
            get { return resourceManager.GetString("DBSaver_ActivityTypeStr"); }
        }

        internal static string DBSaver_AuditConfigurationIdStr
        {
            get { return resourceManager.GetString("DBSaver_AuditConfigurationIdStr"); }
        }

        internal static string DBSaver_AuditModulesCollectionWasEmpty
        {
            get { return resourceManager.GetString("DBSaver_AuditModulesCollectionWasEmpty"); }
        }

        internal static string DBSaver_BeginSavePSResData
        {
            get { return resourceManager.GetString("DBSaver_BeginSavePSResData"); }
        }

        internal static string DBSaver_CRVMExceptionStr
        {
            get { return resourceManager.GetString("DBSaver_CRVMExceptionStr"); }
        }

        internal static string DBSaver_CRVMTotalNumberOfRecordsFound
        {
            get { return resourceManager.GetString("DBSaver_CRVMTotalNumberOfRecordsFound"); }
        }

        internal static string DBSaver_ColumnSeparator
        {
            get { return resourceManager.GetString("DBSaver_ColumnSeparator"); }
        }

        internal static string DBSaver_ConditionSeparator
        {
            get { return resourceManager.GetString("DBSaver_ConditionSeparator"); }
        }

        internal static string DBSaver_DeleteFromSeparator
        {
            get { return resourceManager.GetString("DBSaver_DeleteFromSeparator"); }
        }

        internal static string DBSaver_DeleteFromSeparator2
        {
            get { return resourceManager.GetString("DBSaver_DeleteFromSeparator2"); }
        }

        internal static string DBSaver_DeleteSQLTemplate
        {
            get { return resourceManager.GetString("DBSaver_DeleteSQLTemplate"); }
        }

        internal static string DBSaver_DisplayNameStr
        {
            get { return resourceManager.GetString("DBSaver_DisplayNameStr"); }
        }

        internal static string DBSaver_EllaVanProductIDStr
        {
            get { return resourceManager.GetString("DBSaver_EllaVanProductIDStr"); }
        }

        internal static string DBSaver_EmptyLiteralStr
        {
            get { return resourceManager.GetString("DBSaver_EmptyLiteralStr"); }
        }

        internal static string DBSaver_ErrorCodeStr
        {
            get { return resourceManager.GetString("DBSaver_ErrorCodeStr"); }
        }

        internal static string DBSaver_ErrorDatabaseUpdated01
        {
            get { return resourceManager.GetString("DBSaver_ErrorDatabaseUpdated01"); }
        }

        internal static string DBSaver_ErrorDatabaseUpdated02
        {
            get { return resourceManager.GetString("DBSaver_ErrorDatabaseUpdated02"); }
        }

        internal static string DBSaver_ErrorDatabaseUpdated03
        {
            get { return resourceManager.GetString("DBSaver_ErrorDatabaseUpdated03"); }
        }

        internal static string DBSaver_ErrorDatabaseUpdated04
        {
            get { return resourceManager.GetString("DBSaver_ErrorDatabaseUpdated04"); }
        }

        internal static string DBSaver_ErrorExceptionStr
        {
            get { return resourceManager.GetString("DBSaver_ErrorExceptionStr"); }
        }

        internal static string DBSaver_ErrorImpossibleToGetDomain
        {
            get { return resourceManager.GetString("DBSaver_ErrorImpossibleToGetDomain"); }
        }

        internal static string DBSaver_ErrorInsertIntoListOfSnapshotsFailed
        {
            get { return resourceManager.GetString("DBSaver_ErrorInsertIntoListOfSnapshotsFailed"); }
        }

        internal static string DBSaver_ErrorInsertIntoPermissionsFailed
        {
            get { return resourceManager.GetString("DBSaver_ErrorInsertIntoPermissionsFailed"); }
        }

        internal static string DBSaver_ErrorMessageStr
        {
            get { return resourceManager.GetString("DBSaver_ErrorMessageStr"); }
        }

        internal static string DBSaver_ErrorMiddlePartOfTheMessage
        {
            get { return resourceManager.GetString("DBSaver_ErrorMiddlePartOfTheMessage"); }
        }

        internal static string DBSaver_ErrorReferenceToObject
        {
            get { return resourceManager.GetString("DBSaver_ErrorReferenceToObject"); }
        }

        internal static string DBSaver_ExceptionErrorStr
        {
            get { return resourceManager.GetString("DBSaver_ExceptionErrorStr"); }
        }

        internal static string DBSaver_ExceptionStackTrace
        {
            get { return resourceManager.GetString("DBSaver_ExceptionStackTrace"); }
        }

        internal static string DBSaver_ExceptionStr
        {
            get { return resourceManager.GetString("DBSaver_ExceptionStr"); }
        }

        internal static string DBSaver_FSDataSaveComplete
        {
            get { return resourceManager.GetString("DBSaver_FSDataSaveComplete"); }
        }

        internal static string DBSaver_FSExceptionErrorStr
        {
            get { return resourceManager.GetString("DBSaver_FSExceptionErrorStr"); }
        }

        internal static string DBSaver_FSExceptionStr
        {
            get { return resourceManager.GetString("DBSaver_FSExceptionStr"); }
        }

        internal static string DBSaver_FoundNumberOfRecords
        {
            get { return resourceManager.GetString("DBSaver_FoundNumberOfRecords"); }
        }

        internal static string DBSaver_GPExceptionStr
        {
            get { return resourceManager.GetString("DBSaver_GPExceptionStr"); }
        }

        internal static string DBSaver_GPTotalNumberOfRecordsFound
        {
            get { return resourceManager.GetString("DBSaver_GPTotalNumberOfRecordsFound"); }
        }

        internal static string DBSaver_GPValueDelimiter
        {
            get { return resourceManager.GetString("DBSaver_GPValueDelimiter"); }
        }

        internal static string DBSaver_GPValuePrefix
        {
            get { return resourceManager.GetString("DBSaver_GPValuePrefix"); }
        }

        internal static string DBSaver_If1IntoSaveSnapshot
        {
            get { return resourceManager.GetString("DBSaver_If1IntoSaveSnapshot"); }
        }

        internal static string DBSaver_If1IntoSaveSnapshotServer
        {
            get { return resourceManager.GetString("DBSaver_If1IntoSaveSnapshotServer"); }
        }

        internal static string DBSaver_If1IntoSaveSnapshotTime
        {
            get { return resourceManager.GetString("DBSaver_If1IntoSaveSnapshotTime"); }
        }

        internal static string DBSaver_IgnoredRecordsNumber
        {
            get { return resourceManager.GetString("DBSaver_IgnoredRecordsNumber"); }
        }

        internal static string DBSaver_InsertRowDetailsSQLCRArchive
        {
            get { return resourceManager.GetString("DBSaver_InsertRowDetailsSQLCRArchive"); }
        }

        internal static string DBSaver_InsertRowSQLAccessArchive
        {
            get { return resourceManager.GetString("DBSaver_InsertRowSQLAccessArchive"); }
        }

        internal static string DBSaver_InsertRowSQLArchive
        {
            get { return resourceManager.GetString("DBSaver_InsertRowSQLArchive"); }
        }

        internal static string DBSaver_InsertRowSQLChangesArchive
        {
            get { return resourceManager.GetString("DBSaver_InsertRowSQLChangesArchive"); }
        }

        internal static string DBSaver_InsertSQLNoOutputTemplate
        {
            get { return resourceManager.GetString("DBSaver_InsertSQLNoOutputTemplate"); }
        }

        internal static string DBSaver_InsertSQLTemplate
        {
            get { return resourceManager.GetString("DBSaver_InsertSQLTemplate"); }
        }

        internal static string DBSaver_IsMultiValueStr
        {
            get { return resourceManager.GetString("DBSaver_IsMultiValueStr"); }
        }

        internal static string DBSaver_LocalAuditActivityStrStr
        {
            get { return resourceManager.GetString("DBSaver_LocalAuditActivityStrStr"); }
        }

        internal static string DBSaver_LocalAuditChangeID
        {
            get { return resourceManager.GetString("DBSaver_LocalAuditChangeID"); }
        }

        internal static string DBSaver_MultiValueReplacement
        {
            get { return resourceManager.GetString("DBSaver_MultiValueReplacement"); }
        }

        internal static string DBSaver_MultiValueToken1
        {
            get { return resourceManager.GetString("DBSaver_MultiValueToken1"); }
        }

        internal static string DBSaver_MultiValueToken2
        {
            get { return resourceManager.GetString("DBSaver_MultiValueToken2"); }
        }

        internal static string DBSaver_MultiValueToken3
        {
            get { return resourceManager.GetString("DBSaver_MultiValueToken3"); }
        }

        internal static string DBSaver_NewValueStr
        {
            get { return resourceManager.GetString("DBSaver_NewValueStr"); }
        }

        internal static string DBSaver_ObjectPathStr
        {
            get { return resourceManager.GetString("DBSaver_ObjectPathStr"); }
        }

        internal static string DBSaver_ObjectTypeStr
        {
            get { return resourceManager.GetString("DBSaver_ObjectTypeStr"); }
        }

        internal static string DBSaver_OldValueStr
        {
            get { return resourceManager.GetString("DBSaver_OldValueStr"); }
        }

        internal static string DBSaver_PSCRCollectionWasNotFound
        {
            get { return resourceManager.GetString("DBSaver_PSCRCollectionWasNotFound"); }
        }

        internal static string DBSaver_PSCRDataSaveComplete
        {
            get { return resourceManager.GetString("DBSaver_PSCRDataSaveComplete"); }
        }

        internal static string DBSaver_PSCRObjectWasIncorrect
        {
            get { return resourceManager.GetString("DBSaver_PSCRObjectWasIncorrect"); }
        }

        internal static string DBSaver_PropertiesCommonStr
        {
            get { return resourceManager.GetString("DBSaver_PropertiesCommonStr"); }
        }

        internal static string DBSaver_PropertyNameStr
        {
            get { return resourceManager.GetString("DBSaver_PropertyNameStr"); }
        }

        internal static string DBSaver_RemoveOldRowsForSnapshot
        {
            get { return resourceManager.GetString("DBSaver_RemoveOldRowsForSnapshot"); }
        }

        internal static string DBSaver_RemoveOldRowsFrom
        {
            get { return resourceManager.GetString("DBSaver_RemoveOldRowsFrom"); }
        }

        internal static string DBSaver_RemoveOldRowsFrom1
        {
            get { return resourceManager.GetString("DBSaver_RemoveOldRowsFrom1"); }
        }

        internal static string DBSaver_RemoveRowsFrom
        {
            get { return resourceManager.GetString("DBSaver_RemoveRowsFrom"); }
        }

        internal static string DBSaver_SQLCRExceptionErrorStr
        {
            get { return resourceManager.GetString("DBSaver_SQLCRExceptionErrorStr"); }
        }

        internal static string DBSaver_SQLCRExceptionStr
        {
            get { return resourceManager.GetString("DBSaver_SQLCRExceptionStr"); }
        }

        internal static string DBSaver_SavingADData
        {
            get { return resourceManager.GetString("DBSaver_SavingADData"); }
        }

        internal static string DBSaver_SavingActivityData
        {
            get { return resourceManager.GetString("DBSaver_SavingActivityData"); }
        }

        internal static string DBSaver_SavingCRVMData
        {
            get { return resourceManager.GetString("DBSaver_SavingCRVMData"); }
        }

        internal static string DBSaver_SavingECRData
        {
            get { return resourceManager.GetString("DBSaver_SavingECRData"); }
        }

        internal static string DBSaver_SavingFSData
        {
            get { return resourceManager.GetString("DBSaver_SavingFSData"); }
        }

        internal static string DBSaver_SavingFileAccess
        {
            get { return resourceManager.GetString("DBSaver_SavingFileAccess"); }
        }

        internal static string DBSaver_SavingFileChanges
        {
            get { return resourceManager.GetString("DBSaver_SavingFileChanges"); }
        }

        internal static string DBSaver_SavingGPData
        {
            get { return resourceManager.GetString("DBSaver_SavingGPData"); }
        }

        internal static string DBSaver_SavingSCData
        {
            get { return resourceManager.GetString("DBSaver_SavingSCData"); }
        }

        internal static string DBSaver_SavingSPData
        {
            get { return resourceManager.GetString("DBSaver_SavingSPData"); }
        }

        internal static string DBSaver_SavingSQLData
        {
            get { return resourceManager.GetString("DBSaver_SavingSQLData"); }
        }

        internal static string DBSaver_SelectSQLSuffix
        {
            get { return resourceManager.GetString("DBSaver_SelectSQLSuffix"); }
        }

        internal static string DBSaver_SelectSQLTemplate
        {
            get { return resourceManager.GetString("DBSaver_SelectSQLTemplate"); }
        }

        internal static string DBSaver_SnapshotParamsSuffix
        {
            get { return resourceManager.GetString("DBSaver_SnapshotParamsSuffix"); }
        }

        internal static string DBSaver_StartSavingData
        {
            get { return resourceManager.GetString("DBSaver_StartSavingData"); }
        }

        internal static string DBSaver_TotalNumberOfAccessRecordsFound
        {
            get { return resourceManager.GetString("DBSaver_TotalNumberOfAccessRecordsFound"); }
        }

        internal static string DBSaver_TotalNumberOfRecordsFound
        {
            get { return resourceManager.GetString("DBSaver_TotalNumberOfRecordsFound"); }
        }

        internal static string DBSaver_TypeWasNotFound
        {
            get { return resourceManager.GetString("DBSaver_TypeWasNotFound"); }
        }

        internal static string DBSaver_WhereStringStr
        {
            get { return resourceManager.GetString("DBSaver_WhereStringStr"); }
        }

        internal static string DBSaver_WhoStr
        {
            get { return resourceManager.GetString("DBSaver_WhoStr"); }
        }

        internal static string DBSaver_WithoutModification
        {
            get { return resourceManager.GetString("DBSaver_WithoutModification"); }
        }
    }
}
