/*
 * Reads IIS logging settings from a computer with credentials, and turns raw record data plus a
 * user into an IISLogRecord.
 */
namespace Ellavan.ALE.Services.API.IISLogging
{
	using DomainModel.Network;
	using DomainModel.Security;

	public interface ILogManager
	{
		#region Public Methods and Operators

		Settings GetSettings(Computer computer, Credentials credentials);

		IISLogRecord ConvertToRecord(IISLogRecordData data, User user);

		#endregion
	}
}
