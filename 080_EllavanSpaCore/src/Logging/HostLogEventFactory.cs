/*
 * Adapts HostEventsHelper to the four factory interfaces that HostLogEventFactory implements, so
 * components that depend on those interfaces receive the host's events. Every member forwards its
 * arguments unchanged to the helper method for the same event and returns the new event it gets
 * back. The class holds no state.
 */
namespace Ellavan.Spa.Core.Logging
{
	using Ellavan.Spa.Common.Core.Logging;


	/// <summary>
	/// Because the class keeps no fields, a single instance can serve all four interface roles at
	/// once.
	/// </summary>
	public class HostLogEventFactory : IConfigSynchronizerLogEventFactory, IDataSetReaderLogEventFactory, IDeleteRepoTempLogEventFactory, IEmailSenderLogEventFactory
	{
		#region IConfigSynchronizer LogEventFactory Members

		public LogEventInfo GetAddItemError(string itemName, string errorMsg)
		{
		    return HostEventsHelper.GetAddItemError(itemName, errorMsg);
		}

		public LogEventInfo GetRemoveItemError(string itemName, string errorMsg)
		{
		    return HostEventsHelper.GetRemoveItemError(itemName, errorMsg);
		}

        public LogEventInfo GetUpgradeItemError(string itemName, string errorMsg)
        {
            return HostEventsHelper.GetUpgradeItemError(itemName, errorMsg);
        }

		public LogEventInfo GetValidateItemError(string itemName, string errorMsg)
		{
		    return HostEventsHelper.GetValidateItemError(itemName, errorMsg);
		}

		/// <summary>
		/// The parameter is called itemName here but reaches the helper's itemValue, which is
		/// normalized, unlike the item names in the error methods.
		/// </summary>
		public LogEventInfo GetDuplicateItemWarning(string itemName)
		{
		    return HostEventsHelper.GetDuplicateItemWarning(itemName);
		}

		public LogEventInfo GetOpenReaderError(string error)
		{
		    return HostEventsHelper.GetOpenReaderError(error);
		}

		public LogEventInfo GetLoadRecordError(string error)
		{
		    return HostEventsHelper.GetLoadRecordError(error);
		}

		/// <summary>
		/// This member has no Get prefix, yet it still delegates to
		/// GetCannotDeleteTemporaryDataEvent and produces the Maintenance warning 1123.
		/// </summary>
		public LogEventInfo CannotDeleteTemporaryDataEvent(string error)
		{
		    return HostEventsHelper.GetCannotDeleteTemporaryDataEvent(error);
		}

		public LogEventInfo GetSendEmailError(string recepient, string error)
		{
		    return HostEventsHelper.GetSendEmailError(recepient, error);
		}

		public LogEventInfo GetSendEmailUnexpectedError(string error)
		{
		    return HostEventsHelper.GetSendEmailUnexpectedError(error);
		}
		#endregion
	}
}
