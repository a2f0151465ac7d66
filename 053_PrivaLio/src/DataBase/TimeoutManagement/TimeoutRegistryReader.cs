/*
 * Supplies the connection and command timeouts from the "SQLServer" key under "Software" in the
 * registry. The registry is read again on every property get, so changes to the registry take
 * effect without a restart. A value that is missing, cannot be parsed or throws falls back to a
 * fixed default: 30 for the connection and 1800 for commands.
 */
using System;
using System.Diagnostics;

namespace PrivaLio.Database.TimeoutManagement
{
	public class TimeoutRegistryReader : IDatabaseTimeout
	{
		public int ConnectionTimeout
		{
			get
			{
				return this.ConvertRegEntryToInt(this.SelectRegEntryByName("SQLConnectionTimeout"), this._connectionTimeout);
			}
		}

		public int OperationTimeout
		{
			get
			{
				return this.ConvertRegEntryToInt(this.SelectRegEntryByName("SQLCmdTimeout"), this._operationTimeout);
			}
		}

		private int ConvertRegEntryToInt(object registryEntry, int defaultValue)
		{
			int result = defaultValue;
			if (registryEntry != null)
			{
				try
				{
					if (!int.TryParse(registryEntry.ToString(), out result))
					{
						// int.TryParse sets result to 0 when it fails, so the default has to be
						// restored. For example, "abc" gives 30 for the connection rather than 0.
						result = defaultValue;
					}
				}
				catch (Exception ex)
				{
					Trace.TraceWarning("Failed to convert value from the regictry to an integer \r\n {0}", new object[]
					{
						ex.ToString()
					});
				}
			}
			return result;
		}

		private object SelectRegEntryByName(string name)
		{
			string regKeyPath = "Software";
			string keyName = "SQLServer";
			string value = name;
			// Returns null when the setting is absent, and ConvertRegEntryToInt then uses the
			// default.
			return DB_Utils.GetRegistryDBSetting(regKeyPath, keyName, value);
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _connectionTimeout = 30;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _operationTimeout = 1800;
	}
}
