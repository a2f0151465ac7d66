/*
 * Reads the OS version, system drive root and time zone of a host. Each method first checks
 * whether the host is the current machine and, if so, answers from the local environment without
 * querying WMI. Otherwise it runs one WMI query on the operating system class with the given
 * credentials and reads properties from the single returned object. Failures are handled
 * differently: the version lookup logs the error and returns an empty string, while the drive and
 * time zone lookups rethrow service exceptions whose message is formatted with the host. For an
 * unmatched time zone, a custom zone is assembled from WMI offset, bias and transition values,
 * with CreateTransitionTime building the transitions.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.Services.API.Wmi;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Helpers;
using IEnvironment = Ellavan.ALE.Infrastructure.API.Services.IEnvironment;

sealed partial class SystemInfoService : IDomainInfoProvider
{
	private readonly IEnvironment _environment;

	private readonly IWmiManager _wmiManager;

	public SystemInfoService(IEnvironment environment, IWmiManager wmiManager)
	{
		_environment = environment;
		_wmiManager = wmiManager;
	}

	public string GetOSVersion(string host, Credentials credentials)
	{
		if (NetworkExtensions2.IsCurrentHost(_environment, host))
		{
			return _environment.OSVersion;
		}

		try
		{
			// The query names Caption, but only the Version value is read from the result.
			using (var query = _wmiManager.Query(host, credentials, WMITypes.OperatingSystem, WMIPropertyTypes.Caption))
			{
				var queryObject = query.ExecuteForOne();
				if (null != queryObject)
				{
					return queryObject.GetValue<string>(WMIPropertyTypes.Version);
				}
			}
		}
		catch (AleException e)
		{
            Logger.Debug(e.ToString());
		}

        // This is reached both when the query returns no object and after a logged AleException,
        // so callers cannot tell "no data" from "query failed".
        return String.Empty;
    }

	public string GetDomainName(string host, Credentials credentials)
    {
        Logger.Debug("Invoking GetDrivePath for " + host + " host.");

        string result;

        if (NetworkExtensions2.IsCurrentHost(_environment, host))
        {
            result = _environment.OSDrive;
        }
        else
        {
            var driveLetterInfo = String.Empty;

            try
            {
                using (var query = _wmiManager.Query(host, credentials, WMITypes.OperatingSystem, WMIPropertyTypes.Caption))
                {
                    var queryObject = query.ExecuteForOne();
                    if (null != queryObject)
                    {
                        driveLetterInfo = queryObject.GetValue<string>(WMIPropertyTypes.SystemDrive);
                    }
                }
            }
            catch (AleException e)
            {
                // A WMI failure becomes an AleException whose message includes the host, with the
                // original exception kept as the inner cause.
                throw Utils.GetExcpetionWithCorrectMessage<AleException>(ErrorMessages.GetResourceString50().AsFormat(host), e);
            }

            // A missing or empty SystemDrive is treated as an error rather than returned as an
            // empty path.
            if (string.IsNullOrEmpty(driveLetterInfo))
            {
                throw new ServiceException(ErrorMessages.GetResourceString50().AsFormat(host));
            }

            // Reduces the reported value to its root, e.g. "C:\Windows" gives "C:\".
            result = Path.GetPathRoot(driveLetterInfo);
        }
        
        Logger.Debug("GetDrivePath for " + host + " host ended with result: " + result);

        return result;
    }

	public TimeZoneInfo GetTimeZone(string host, Credentials credentials)
    {
        Logger.Debug("Invoking GetTimeZoneInfo for " + host + " host.");
        // UTC is the default, so a remote query that returns no object yields UTC rather than an
        // error.
        var result = TimeZoneInfo.Utc;
        if (NetworkExtensions2.IsCurrentHost(_environment, host))
        {
            result = _environment.TimeZone;
        }
        else
        {
            try
            {
                using (var query = _wmiManager.Query(host, credentials, WMITypes.OperatingSystem, WMIPropertyTypes.CurrentTimeZoneAsRawValue))
                {
                    var queryObject = query.ExecuteForOne();
                    if (null != queryObject)
                    {
                        var standardName = queryObject.GetValue<string>(WMIPropertyTypes.CurrentTimeZoneStandardName);
                        var daylightName = queryObject.GetValue<string>(WMIPropertyTypes.Version);
                        // When the name lookup succeeds, its zone is returned directly and none of
                        // the bias-based building below runs.
                        if (!TryParseWindowsTimeZoneByStandardName(standardName, daylightName, out result))
                        {
                            // Both biases must be positive before a daylight adjustment rule is
                            // built; otherwise the zone gets a fixed offset only.
                            if (queryObject.GetValue<uint>(WMIPropertyTypes.DaylightBias) > 0 && queryObject.GetValue<uint>(WMIPropertyTypes.StandardBias) > 0)
                            {
                                // The rule spans all dates and uses DaylightBias minutes as the
                                // daylight delta. It starts at the transition read under the
                                // StandardHour prefix and ends at the one read under DaylightHour.
                                var timeZone = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue, DateTime.MaxValue, TimeSpan.FromMinutes(queryObject.GetValue<int>(WMIPropertyTypes.DaylightBias)), CreateTransitionTime(queryObject, WMIPropertyTypes.StandardHour), CreateTransitionTime(queryObject, WMIPropertyTypes.DaylightHour));

                                // The base offset is the raw WMI value in minutes, e.g. -300 gives
                                // -05:00; an offset outside ±14 hours makes this call throw an
                                // ArgumentException.
                                result = TimeZoneInfo.CreateCustomTimeZone(
                                    standardName, 
                                    TimeSpan.FromMinutes(queryObject.GetValue<int>(WMIPropertyTypes.CurrentTimeZoneAsRawValue)), 
                                    daylightName, 
                                    standardName, 
                                    queryObject.GetValue<string>(WMIPropertyTypes.CurrentTimeZoneDaylightSavingTimeInMin),
                                    new[] { timeZone });
                            }
                            else
                            {
                                result = TimeZoneInfo.CreateCustomTimeZone(
                                    standardName, 
                                    TimeSpan.FromMinutes(queryObject.GetValue<int>(WMIPropertyTypes.CurrentTimeZoneAsRawValue)), 
                                    daylightName, 
                                    standardName);
                            }

                            Logger.Debug(string.Format("TimeZone acquired from '{0}' by WMI query: BaseUtcOffset = '{1}'.", host, result.BaseUtcOffset));
                        }
                    }
                }
            }
            catch (AleException e)
            {
                throw Utils.GetExcpetionWithCorrectMessage<AleException>(ErrorMessages.GetResourceString18().AsFormat(host), e);
            }
            catch (SystemException ex)
            {
                // Other runtime errors, such as invalid arguments from the time zone or transition
                // builders, are wrapped in a ServiceException with the same host-formatted
                // message.
                throw new ServiceException(ErrorMessages.GetResourceString18().AsFormat(host), ex);
            }
        }
        
        Logger.Debug(string.Format("GetTimeZoneInfo for {0} host ended with result: {1}.", host, result));
        return result;
    }

	/// <summary>
	/// Reads the hour, minute, second, month, day and quarter values stored under the given
	/// property prefix and turns them into a floating transition rule.
	/// </summary>
	internal static TimeZoneInfo.TransitionTime CreateTransitionTime(IQueryObject query, string propertyName)
    {
        // The time-of-day DateTime must keep the date 0001-01-01, because CreateFloatingDateRule
        // rejects a time value that carries any other date.
        var year = 1;
        var month = 1;
        var day = 1;
        var hour = query.GetValue<int>(propertyName + WMIPropertyTypes.Hour);
        var minute = query.GetValue<int>(propertyName + WMIPropertyTypes.Minute);
        var second = query.GetValue<int>(propertyName + WMIPropertyTypes.Second);
        var month1 = query.GetValue<int>(propertyName + WMIPropertyTypes.Month);
        var propertyName1 = query.GetValue<int>(propertyName + WMIPropertyTypes.Day);
        var propertyName2 = query.GetValue<int>(propertyName + WMIPropertyTypes.Quarter);
        // The Day value is passed as the week number (1 to 5) and the Quarter value as the day of
        // the week. For example, month 3, day 2, quarter 0 and hour 2 give the second Sunday of
        // March at 02:00. Out-of-range values throw an exception, which GetTimeZone's
        // SystemException handler wraps.
        var transitionTime = TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(year, month, day, hour, minute, second), month1, propertyName1, (DayOfWeek)propertyName2);
        
        return transitionTime;
    }
}
