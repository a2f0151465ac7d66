/*
 * Runs one license statistics round: it collects usage data, reads the custom instance id, license
 * records and active applications, then builds the report text and sends it. A successful round
 * clears the failure state kept by ErrorReporter. A send failure is recorded there and rethrown,
 * while any other exception is only traced and rethrown, so it neither starts nor advances the
 * failure wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVan.CommonHelper.Tracing;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Properties;

internal sealed class LicenseUsageReporter
{
	public void Run()
	{
		try
		{
			_licenseUsageConfigurationAccessor.Collect();
			string instanceIdentifier = _licenseUsageConfigurationAccessor.GetCustomInstanceId();
			IEnumerable<LicenseRecord> licensesUsageInformation = _licenseUsageConfigurationAccessor.GetLicenseUsages();
			IEnumerable<AuditedSystemApplication> activeApplications = _licenseUsageConfigurationAccessor.GetActiveApplications();
			PostLicenseUsageInformation(instanceIdentifier, licensesUsageInformation, activeApplications);
			// This line is also reached when there are no license records and nothing is sent, so
			// the failure state is cleared in that case too.
			UnregisterTimerForRetryIfAny();
		}
		catch (PostLicenseInformationDataException ex)
		{
			Trace.TraceError(StringResources.LicenseUsageInformationRequestHandler_RequestAndPostLicenseUsageInformation_, new object[]
			{
				ex
			});
			// Only this exception type reaches the failure tracking; it comes from
			// HandleStatisticsRequest wrapping any error raised by ReportSender.
			RegisterTimerForRetry(ex);
			throw;
		}
		catch (Exception ex2)
		{
			Trace.TraceError(StringResources.LicenseUsageInformationRequestHandler_RequestAndPostLicenseUsageInformation__
				, new object[]
			{
				ex2
			});
			throw;
		}
	}

	private void PostLicenseUsageInformation(string instanceIdentifier, IEnumerable<LicenseRecord> licensesUsageInformation, IEnumerable<AuditedSystemApplication> usedAuditedSystems)
	{
		if (licensesUsageInformation == null)
		{
			Trace.TraceInformation(StringResources.__skip_sending_because_no_license_information);
			return;
		}
		string data = UsageConfigurationBuilder.BuildConfiguration(instanceIdentifier, licensesUsageInformation, usedAuditedSystems);
		LogStatisticRequest(data);
		HandleStatisticsRequest(data);
	}

	private static void LogStatisticRequest(string statisticMessage)
	{
		TraceHelper.TraceVerbose(StringResources._sending_statistic, new object[]
		{
			statisticMessage
		});
	}

	private static void HandleStatisticsRequest(string statisticMessage)
	{
		try
		{
			ReportSender reportSender = new ReportSender();
			reportSender.SendReport(statisticMessage);
		}
		catch (Exception innerException)
		{
			// Wrapping keeps the original error as InnerException and lets Run tell send failures
			// apart from collection or build failures.
			throw new PostLicenseInformationDataException(innerException.Message, innerException);
		}
	}

	private void UnregisterTimerForRetryIfAny()
	{
		_statisticsSendingAttemptsHandler.ResetErrorState();
	}

	private void RegisterTimerForRetry(Exception reason)
	{
		_statisticsSendingAttemptsHandler.ReportFailure(reason);
	}

	private readonly UsageDataCollector _licenseUsageConfigurationAccessor = new UsageDataCollector();

	private readonly ErrorReporter _statisticsSendingAttemptsHandler = new ErrorReporter();
}
