using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Ellavan.ALE.Services.API.Queries.Common;

namespace Ellavan.ALE.Services.API.EventLog
{
	/// <summary>
	/// Reads the items of a log of this computer that the query selects; the Executor runs it for
	/// a remote event log query.
	/// </summary>
	public class LocalEventLogReader : ILocalComponentReader<EventLogItem>
	{
		#region Fields

		private readonly QueryData<LogName> _data;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// The parameter is named as the typed factory names its argument.
		/// </summary>
		public LocalEventLogReader(QueryData<LogName> data)
		{
			_data = data;
		}

		#endregion

		#region Public Methods and Operators

		public EventLogItem[] GetComponents()
		{
			var query = new EventLogQuery(_data.Data.ToString(), PathType.LogName, _data.Query);
			using (var reader = new EventLogReader(query))
			{
				return ReadAll(reader).ToArray();
			}
		}

		#endregion

		#region Methods

		private static IEnumerable<EventLogItem> ReadAll(EventLogReader reader)
		{
			EventRecord record;
			while ((record = reader.ReadEvent()) != null)
			{
				using (record)
				{
					yield return new EventLogItem
					{
						Id = record.Id,
						AdditionalProperties = record.Properties.Select(x => x.Value.ToString()).ToArray(),
						TimeCreated = Utils.ConvertTimeToUtc(record.TimeCreated.Value, TimeZoneInfo.Local),
						ProviderName = record.ProviderName
					};
				}
			}
		}

		#endregion
	}
}
