/*
 * Carries the data path, the health data path and the report time for a change summary report, as
 * a data contract whose members are fixed after construction and must all be present when
 * deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
	[DataContract]
	public class ChangeSummaryReportParameters
	{
		public ChangeSummaryReportParameters(string dataPath, string healthDataPath, DateTime reportTime)
		{
			// Only null paths are rejected; an empty string passes, and ReportTime, a value type,
			// is taken as given.
			if (dataPath == null)
			{
				throw new ArgumentNullException("dataPath");
			}

			if (healthDataPath == null)
			{
				throw new ArgumentNullException("healthDataPath");
			}

			DataPath = dataPath;
			ReportTime = reportTime;
			HealthDataPath = healthDataPath;
		}

		[DataMember(IsRequired = true)]
		public string DataPath { get; private set; }

		[DataMember(IsRequired = true)]
		public string HealthDataPath { get; private set; }

		[DataMember(IsRequired = true)]
		public DateTime ReportTime { get; private set; }
	}

}
