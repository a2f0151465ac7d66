/*
 * Builds the product's event log writer by handing the current product info to an
 * EventLogWriterFactory and returning what it creates.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core;

namespace Ellavan.Spa.Services.SpaService
{
	internal static class LogHelper
	{
		public static IEventLogWriter GetProductEventLog()
		{
			EventLogWriterFactory eventLogWriterFactory = new EventLogWriterFactory(ProductInfo.Get());

			return eventLogWriterFactory.Create();
		}
	}
}
