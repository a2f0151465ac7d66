/*
 * Builds a reporting window for a subscription, from its stored last-run date up to today, with
 * both ends at midnight. After a run, it stores the new last-run date through the subscriptions
 * root. The schedule check and the enabled flag are read straight from the subscription model.
 */
using System;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;

internal sealed class SubscriptionDataReader : ISubscriptionDataReader
{
	/// <summary>
	/// This holds only a date, so its TimeOfDay is always zero, and Stop is the same.
	/// </summary>
	private static readonly DateTime Start = DateTime.Now.Date;

	private static readonly DateTime Stop = DateTime.Now.Date;

	public SubscriptionDateTimeInterval ReadDataInterval(SubscriptionModel subscription)
	{
		return new SubscriptionDateTimeInterval
		{
			From = GetLastRunDateTime(subscription),
			To = GetToDateTime(subscription)
		};
	}

	public bool RunLosted(SubscriptionModel subscription)
	{
		return subscription.Schedule.ScheduleInfo.RunLosted();
	}

	public void Update(SubscriptionsRoot root, SubscriptionModel subscription, DateTime newLastRunDate)
	{
		// This is set before Save so the saved subscription carries the new date.
		subscription.Schedule.ScheduleInfo.LastRun = newLastRunDate;
		root.Save(subscription);
		System.Diagnostics.Trace.TraceInformation("Last run date was updated to " + subscription.Schedule.ScheduleInfo.LastRun);
	}

	public bool SendErrorsByEmail => true;

	private static DateTime GetLastRunDateTime(SubscriptionModel subscription)
	{
		DateTime lastRun = subscription.Schedule.ScheduleInfo.LastRun;
		// A last run at 15:30 gives 00:00 of that same day.
		return lastRun.Date + Start.TimeOfDay;
	}

	private static DateTime GetToDateTime(SubscriptionModel subscription)
	{
		return DateTime.Now.Date + Stop.TimeOfDay;
	}

	public bool Enabled(SubscriptionModel subscription)
	{
		return subscription.Enabled;
	}
}
