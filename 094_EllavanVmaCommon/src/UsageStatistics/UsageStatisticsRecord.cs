/*
 * A named, serializable record of usage data. It holds integer counters, extra string columns and
 * system info strings, each in a name-keyed dictionary. The dictionaries are built once and their
 * getters return the same instances, so callers fill them in place.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Vma.Common.UsageStatistics
{
	[Serializable]
	public class UsageStatisticsRecord
	{
		private String _name;
		private readonly Dictionary<String, int> _counters;
		private readonly Dictionary<String, String> _additionalColumns;
		private readonly Dictionary<String, String> _systemInfos;

		public UsageStatisticsRecord(String name, Action<UsageStatisticsRecord> initializer = null)
		{
			Name = name;
			_additionalColumns = new Dictionary<String, String>();
			_counters = new Dictionary<string, int>();
			_systemInfos = new Dictionary<String, String>();

			// The initializer runs after all dictionaries exist, so it can populate them.
			if (initializer != null)
			{
				initializer(this);
			}
		}

		public String Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		public Dictionary<String, int> Counters
		{
			get
			{
				return _counters;
			}
		}

		public Dictionary<String, String> AdditionalColumns
		{
			get
			{
				return _additionalColumns;
			}
		}

		public Dictionary<String, String> SystemInfos
		{
			get
			{
				return _systemInfos;
			}
		}

		public void SetTimeDetail(DateTime fromTime)
		{
			var column = "TimeDetails";
			// fromTime is converted to UTC first. A value of kind Unspecified is treated as local
			// time.
			var timeSpan = DateTime.UtcNow - fromTime.ToUniversalTime();
			// The cast truncates: 90.7 seconds gives 90, and a fromTime in the future gives a
			// negative value.
			var timeInSec = (int)timeSpan.TotalSeconds;
			// A second call overwrites the earlier value.
			AdditionalColumns[column] = timeInSec.ToString();
		}
	}
}
