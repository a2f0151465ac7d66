/*
 * Maps raw IIS log entries to records and discovers a computer's IIS log directory over WMI.
 * ConvertToRecord only parses the entry, while GetSettings runs one packet-privacy WMI query
 * against the target computer with the supplied credentials.
 */
using System.Net;
using JetBrains.Annotations;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.IISLogging;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Wmi;
using Ellavan.ALE.Services.IISLogging;

internal sealed class IisLogManager : ILogManager
{
	public IisLogManager(IWmiManager wmi, IUserManager userMgr)
	{
		_wmi = wmi;
		_userMgr = userMgr;
	}
	
	[NotNull]
	public IISLogRecord ConvertToRecord(IISLogRecordData item, User user)
	{
		// An unparseable client address becomes IPAddress.None instead of failing, so one bad
		// entry does not stop conversion.
		if ( !IPAddress.TryParse(item.ClientIPAddress, out IPAddress ipAddress) )
		{
			Logger.Warning($"Cannot parse ip address '{item.ClientIPAddress}'");
			ipAddress = IPAddress.None;
		}
		var clientInfo = IISLogRecordExtensions.ParseUserAgent(item);
		return new IISLogRecord(item.UriQuery, clientInfo.OS.ToString(), clientInfo.UA.ToString(), ipAddress, user);
	}

	[NotNull]
	public Ellavan.ALE.Services.API.IISLogging.Settings GetSettings([NotNull] Computer computer, Credentials credentials)
	{
		Logger.Debug("Discovering IIS Logs settings...");
		// The query object is disposed on exit; ExecuteForOne takes a single matching object, and
		// a null result throws.
		using ( var results = _wmi.Query(computer, credentials, StringDecoder.GetString(1751752686), StringDecoder.GetString(1751752657), AuthenticationLevel.PacketPrivacy) )
		{
			results.Clause.AddCriteria(Criteria.Equals(StringDecoder.GetString(1751750340), StringDecoder.GetString(1751752639)));
			IQueryObject mof = results.ExecuteForOne();
			if ( mof == null )
				throw new ServiceException(StringDecoder.GetString(1751752617));
			// The directory value is returned as read, with no check that it exists.
			string dir = mof.GetValue<string>(StringDecoder.GetString(1751752591));
			
			Logger.Debug($"IIS logs have been found at UNC path = {dir}");
			return new Ellavan.ALE.Services.API.IISLogging.Settings {
				LogsDirectory = dir }; 
		}
	}

	private readonly IWmiManager _wmi;
	private readonly IUserManager _userMgr;
}
