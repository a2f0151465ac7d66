/*
 * Gets loggers from the currently configured Common.Logging adapter; the generic overload forwards
 * typeof(T).
 */
using Common.Logging;
using System;


namespace Ellavan.Spa.Common
{
	public class DefaultLogManager : ILoggerFactory
	{
		#region ILoggerFactory Members

		public ILog GetLogger<T>()
		{
			return GetLogger(typeof(T));
		}

		public ILog GetLogger(Type type)
		{
			return LogManager.Adapter.GetLogger(type);
		}

		#endregion ILoggerFactory Members
	}
}
