/*
 * Throttles failure alerts for statistic sending using a date string stored as
 * SendStatisticRegisteredDate through ConsoleRegistryAccessor. The first failure only stores
 * today's date. Later failures write an event-log error with the reason and server base address
 * once the wait has passed, and because the date is not changed, each failure after that logs
 * again until ResetErrorState deletes the value.
 */
using System;
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Properties;

internal sealed class ErrorReporter
{
	public void ResetErrorState()
	{
		RemoveScheduledTimerRegardlessIfAny();
	}

	public void ReportFailure(Exception reason)
	{
		DateTime timerRegistrationDate;
		if (!TryGetTimerRegistrationDate(out timerRegistrationDate))
		{
			Trace.TraceInformation(StringResources._registering_watchdog_timer_required);
			RegisterTimer();
			return;
		}
		if (!InactiveForEnoughTime(timerRegistrationDate))
		{
			Trace.TraceInformation(StringResources.__wait_until_the_next_day);
			return;
		}
		Trace.TraceInformation(StringResources.__report_about_failure);
		_ellavanEventLogger.LogError(LocalizedStrings.GetText(), new object[]
		{
			reason.Message,
			ServerAddressHelper.GetBaseAddress()
		});
	}

	private bool InactiveForEnoughTime(DateTime startDate)
	{
		DateTime now = DateTime.Now;
		Trace.TraceInformation(StringResources.___comparing_registration_date___0__with_current_date___1_, new object[]
		{
			startDate.Date,
			now.Date
		});
		// Compares calendar dates only: with a date stored on the 10th, a failure on the 12th
		// returns false and one on the 13th returns true.
		return now.Date > startDate.Date.AddDays(2.0);
	}

	private  void RegisterTimer()
	{
		DateTime now = DateTime.Now;
		Trace.TraceInformation(StringResources._registering_watchdog_timer_at__0_, new object[]
		{
			now.ToShortDateString()
		});
		ConsoleRegistryAccessor.SetValue<string>("SendStatisticRegisteredDate", now.ToShortDateString());
	}

	private void RemoveScheduledTimerRegardlessIfAny()
	{
		Trace.TraceInformation(StringResources.___unregistering_wtchdog_timer_if_any__);
		string text;
		if (!ConsoleRegistryAccessor.TryGetValue<string>("SendStatisticRegisteredDate", out text))
		{
			return;
		}
		ConsoleRegistryAccessor.DeleteValue("SendStatisticRegisteredDate");
	}

	private bool TryGetTimerRegistrationDate(out DateTime result)
	{
		result = DateTime.Now;
		string text;
		// Missing, empty or unparsable text yields false, so ReportFailure stores a fresh date;
		// writing and parsing both use the current culture.
		return ConsoleRegistryAccessor.TryGetValue<string>("SendStatisticRegisteredDate", out text) && (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, out result));
	}

	private readonly EllavanEventLogger _ellavanEventLogger = new EllavanEventLogger();
}
