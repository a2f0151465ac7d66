using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;
using SCMLib.StateInTime.SessionProvider;
using SCMLib.StaticReports.DataBase.ConfRep.Converter;

namespace SCMLib.StaticReports.DataBase.ConfRep.Provider
{
    /// <summary>
    /// The configuration database values of one server session: the objects of each of its
    /// snapshot files, read lazily and converted for the session's item and server.
    /// </summary>
    public class ConfRepObjectValueProviderScObject : IConfRepObjectValueProvider
    {
        private readonly DateTime sessionDateTime;
        private readonly string monitoringPlanId;
        private readonly IServerSessionProvider serverSessionProvider;
        private readonly IScObjectToConfRepObjectValueConverter converter;

        public ConfRepObjectValueProviderScObject(DateTime sessionDateTime, string monitoringPlanId,
            IServerSessionProvider serverSessionProvider, IScObjectToConfRepObjectValueConverter converter)
        {
            if (serverSessionProvider == null)
                throw new ArgumentNullException("serverSessionProvider");
            if (converter == null)
                throw new ArgumentNullException("converter");
            this.sessionDateTime = sessionDateTime;
            this.monitoringPlanId = monitoringPlanId;
            this.serverSessionProvider = serverSessionProvider;
            this.converter = converter;
        }

        public IEnumerable<IConfRepObjectValue2> GetConfRepObjectValueCollection()
        {
            foreach (ItemServerSnapshotReader reader in serverSessionProvider.GetSystemSnapshotReaders())
            {
                foreach (IConfRepObjectValue2 value in converter.Convert(ReadObjects(reader), reader.ItemName, reader.ServerName))
                    yield return value;
            }
        }

        private static IEnumerable<ScObject> ReadObjects(ItemServerSnapshotReader reader)
        {
            using (var input = reader.CreateInput())
            {
                ScObject scObject;
                while ((scObject = input.Read()) != null)
                    yield return scObject;
            }
        }
    }
}
