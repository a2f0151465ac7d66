using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Management;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;
using Ellavan.DatabaseInterop;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.SitProcessing.Util;

namespace Ellavan.Vma.SitProcessing.Database
{
    /// <summary>
    /// Stores a collection's sessions in its state-in-time database (SQL Server, as the
    /// collection's database settings in the configuration server name it; 049 checks that the
    /// database is there): one row a session, one row per object of its snapshots, in the two
    /// tables it makes when they are missing. A status
    /// updater, when given, counts each stored session.
    /// </summary>
    public sealed class DatabaseSessionHandler : IDatabaseSessionHandler
    {
        // The two tables the sessions go to, made on first use in the collection's database.
        private const string EnsureSchema =
            "IF OBJECT_ID(N'SitSessions') IS NULL CREATE TABLE SitSessions (Id int IDENTITY PRIMARY KEY, CollectionId uniqueidentifier NOT NULL, " +
            "Name nvarchar(256) NOT NULL, SessionType nvarchar(32) NOT NULL, Created datetime NOT NULL); " +
            "IF OBJECT_ID(N'SitObjects') IS NULL CREATE TABLE SitObjects (SessionId int NOT NULL REFERENCES SitSessions(Id), " +
            "ObjectId nvarchar(450) NOT NULL, ObjectPath nvarchar(max) NULL, ObjectType nvarchar(256) NULL, Properties nvarchar(max) NULL);";

        private const string InsertSession =
            "INSERT INTO SitSessions (CollectionId, Name, SessionType, Created) VALUES (@collectionId, @name, @sessionType, @created); SELECT CAST(SCOPE_IDENTITY() AS int);";

        private const string InsertObject =
            "INSERT INTO SitObjects (SessionId, ObjectId, ObjectPath, ObjectType, Properties) VALUES (@sessionId, @objectId, @objectPath, @objectType, @properties);";

        private readonly SitCollection collection;
        private readonly CancellationTokenWrapper cancellationToken;
        private readonly StatusUpdater statusUpdater;

        public DatabaseSessionHandler(SitCollection collection, CancellationTokenWrapper cancellationToken, StatusUpdater statusUpdater = null)
        {
            this.collection = collection;
            this.cancellationToken = cancellationToken;
            this.statusUpdater = statusUpdater;
        }

        public void SaveSession(SitSession session)
        {
            DatabaseConfiguration settings;
            using (var configurationManager = new ConfigurationManager(ConfigServerFactory.GetInstance(), null))
            {
                settings = configurationManager.GetDatabaseConfiguration(collection.Id.ToString());
            }
            if (!settings.Enabled || string.IsNullOrEmpty(settings.Database))
                throw new InvalidOperationException($"No state-in-time database is set for {collection.Name}");

            string password = settings.Password == null ? null : Utils.Convert(settings.Password);
            var service = new DatabaseService(settings.SqlServerInstance, settings.WindowsAuthentication, settings.UserName, password);
            if (!service.DatabaseExists(settings.Database))
                throw new InvalidOperationException($"The state-in-time database {settings.Database} of {collection.Name} does not exist");

            var builder = new SqlConnectionStringBuilder
            {
                ApplicationName = DatabaseService.ApplicationName,
                DataSource = settings.SqlServerInstance,
                IntegratedSecurity = settings.WindowsAuthentication,
                InitialCatalog = settings.Database
            };
            if (!settings.WindowsAuthentication)
            {
                builder.UserID = settings.UserName;
                builder.Password = password;
            }

            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = new SqlCommand(EnsureSchema, connection))
                {
                    command.ExecuteNonQuery();
                }
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    int sessionId;
                    using (var command = new SqlCommand(InsertSession, connection, transaction))
                    {
                        command.Parameters.Add("@collectionId", SqlDbType.UniqueIdentifier).Value = collection.Id;
                        command.Parameters.Add("@name", SqlDbType.NVarChar).Value = session.Name;
                        command.Parameters.Add("@sessionType", SqlDbType.NVarChar).Value = session.Type.ToString();
                        command.Parameters.Add("@created", SqlDbType.DateTime).Value = DateTime.UtcNow;
                        sessionId = (int)command.ExecuteScalar();
                    }
                    foreach (CRVMObject obj in session.Files.SelectMany(SnapshotReader.ReadObjects))
                    {
                        cancellationToken.CancellationToken.ThrowIfCancellationRequested();
                        using (var command = new SqlCommand(InsertObject, connection, transaction))
                        {
                            command.Parameters.Add("@sessionId", SqlDbType.Int).Value = sessionId;
                            command.Parameters.Add("@objectId", SqlDbType.NVarChar).Value = obj.Id;
                            command.Parameters.Add("@objectPath", SqlDbType.NVarChar).Value = (object)obj.Path ?? DBNull.Value;
                            command.Parameters.Add("@objectType", SqlDbType.NVarChar).Value = (object)obj.Type ?? DBNull.Value;
                            command.Parameters.Add("@properties", SqlDbType.NVarChar).Value =
                                string.Join(CRVMConstants.DELIMETER, obj.Properties.Select(p => p.m_name + Contract.QAM.NameValuePairDelimiter + p.m_value));
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            statusUpdater?.IncrementUpdateCount();
            Trace.TraceInformation($"Session {session.Name} of {collection.Name} stored in {settings.Database}");
        }
    }
}
