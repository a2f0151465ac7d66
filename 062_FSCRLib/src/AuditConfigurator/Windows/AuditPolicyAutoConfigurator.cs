/*
 * Brings a server's audit policy and event log settings to a required configuration and reports
 * any that could not be applied or checked as entries in the caller's error list. Both public
 * DoAutoConfiguration overloads pick a policy configurator, the legacy category one or the
 * Vista-plus one for a given audit policy version, and pass it to the shared protected routine.
 * That routine refreshes group policy, runs the checks with writer handlers, and refreshes again
 * if anything was found wrong. It then re-reads everything with reader handlers and splits the
 * results into settings that still fail and settings reported as fixed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using FSCRLib.ServerSessions;

#pragma warning disable

namespace FSCRLib.AuditConfigurator.Windows
{
	internal class AuditPolicyAutoConfigurator
	{
		/// <summary>
		/// Limit passed to HangingMethodWrapper for each group policy refresh; the unit is whatever
		/// that wrapper uses.
		/// </summary>
		private readonly uint gpUpdateTimeOut = 600u;

		private ConfigurationList ConfList;

		/// <summary>
		/// Second configuration handed to the writer handlers alongside ConfList, for the audit and
		/// log parts separately.
		/// </summary>
		private ConfigurationList ErrorOnConfig;

		private NetworkCredential Credential;

		private EventLogSettingsConfigurator eventLogSettingsConfigurator;

		private bool LocalMode;

		protected string serverName;

		/// <summary>
		/// In local mode, null is passed to the event log configurator instead of serverName, as is
		/// done for both policy configurators.
		/// </summary>
		public AuditPolicyAutoConfigurator(string serverName, ConfigurationList conf, ConfigurationList errorOnConfig, NetworkCredential credential, bool localMode)
		{
			ConfList = conf;
			ErrorOnConfig = errorOnConfig;
			this.serverName = serverName;
			Credential = credential;
			LocalMode = localMode;
			eventLogSettingsConfigurator = new EventLogSettingsConfigurator(localMode ? null : serverName);
		}

		public bool DoAutoConfiguration(bool dcmode, IList<Error> errors)
		{
			LegacyAuditPolicyAutoConfigurator pcConfigurator = new LegacyAuditPolicyAutoConfigurator(LocalMode ? null : serverName);
			return DoAutoConfiguration(pcConfigurator, dcmode, errors);
		}

		/// <summary>
		/// InitializeAdvancedAuditPolicy runs only outside DC mode, which is also the only mode in
		/// which the shared routine writes the local audit policy.
		/// </summary>
		public bool DoAutoConfiguration(bool dcmode, LocalPolicyEditor.AuditPolVersion auditPolVersion, IList<Error> errors)
		{
			VistaPlusAuditPolicyAutoConfigurator localPolicyConfigurator = new VistaPlusAuditPolicyAutoConfigurator(LocalMode ? null : serverName, auditPolVersion);
			if (!dcmode)
			{
				localPolicyConfigurator.InitializeAdvancedAuditPolicy();
			}
			return DoAutoConfiguration(localPolicyConfigurator, dcmode, errors);
		}

		/// <summary>
		/// The result is true only when the whole errors list is empty, so entries already in it
		/// from the caller also make it false. If the first policy refresh fails, nothing is
		/// checked or written.
		/// </summary>
		protected bool DoAutoConfiguration(LocalPolicyConfigurator localPolicyConfigurator, bool dcmode, IList<Error> errors)
		{
			try
			{
				Update();
			}
			catch (Exception ex)
			{
				string message = Properties.Resources.GroupPolicyUpdateFailed;
				errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(message, ex.Message)));
				Tracer.TraceFormatInfo(message, ex);
				return false;
			}
			List<string> policyNameList = new List<string>();
			bool flag = true;
			if (!dcmode)
			{
				// On a domain controller the local audit policy is not written here; only event
				// log settings are, and audit mismatches found later are reported as not
				// configurable on a DC.
				flag = localPolicyConfigurator.CheckLocalPolicy(ConfList.AuditSettings, new LocalPolicyWriter(localPolicyConfigurator, serverName, ErrorOnConfig.AuditSettings, policyNameList, errors));
			}
			flag &= eventLogSettingsConfigurator.CheckEventLogPolicy(ConfList.LogSettings, new LogSettingsWriter(eventLogSettingsConfigurator, serverName, ErrorOnConfig.LogSettings, policyNameList, errors));
			// The checks return false when some setting was invalid. The second refresh lets the
			// re-read in HandleUpdatePolicyError see the updated policy, and its failure is only
			// logged as an error without stopping verification.
			if (!flag)
			{
				try
				{
					Update();
				}
				catch (Exception ex2)
				{
					string message2 = Properties.Resources.GroupPolicyUpdateFailed;
					errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(message2, ex2.Message)));
					Tracer.TraceFormatInfo(message2, ex2);
				}
			}
			// Names that still fail on re-read are taken out of policyNameList, so only the rest
			// are reported as fixed, still with Error severity.
			List<string> list = new List<string>();
			HandleUpdatePolicyError(dcmode, localPolicyConfigurator, list, errors);
			foreach (string item in list)
			{
				policyNameList.Remove(item);
			}
			if (policyNameList.Count != 0)
			{
				string txt = Funcs.CurrentCultureFormatter(Properties.Resources.PoliciesWereFixed, AuditSettingsChecker.GenerateProblemStringDefault(policyNameList));
				errors.Add(new Error(SeverityLevel.Error, serverName, txt));
			}
			return errors.Count == 0;
		}

		/// <summary>
		/// Re-reads audit and log settings with reader handlers into one shared list. In DC mode,
		/// audit mismatches get their own message and the list is cleared. Outside DC mode they
		/// stay, so a non-DC audit mismatch A and a log mismatch L end up together in one
		/// PolicyAutoconfigurationFail message. Every reported name is also added to cantFixes.
		/// </summary>
		private bool HandleUpdatePolicyError(bool dcmode, LocalPolicyConfigurator localPolicyConfigurator, IList<string> cantFixes, IList<Error> errors)
		{
			List<string> list = new List<string>();
			localPolicyConfigurator.CheckLocalPolicy(ConfList.AuditSettings, new LocalPolicyReader(localPolicyConfigurator, serverName, list, errors));
			if (list.Count > 0 & dcmode)
			{
				string txt = Funcs.CurrentCultureFormatter(Properties.Resources.UnableToAutoconfigureAuditOnDC, AuditSettingsChecker.GenerateProblemStringDefault(list));
				errors.Add(new Error(SeverityLevel.Error, serverName, txt));
				foreach (string item in list)
				{
					cantFixes.Add(item);
				}
				list.Clear();
			}
			eventLogSettingsConfigurator.CheckEventLogPolicy(ConfList.LogSettings, new LogSettingsReader(serverName, list, errors));
			if (list.Count > 0)
			{
				string txt2 = Funcs.CurrentCultureFormatter(Properties.Resources.PolicyAutoconfigurationFail, AuditSettingsChecker.GenerateProblemStringDefault(list));
				errors.Add(new Error(SeverityLevel.Error, serverName, txt2));
				foreach (string item2 in list)
				{
					cantFixes.Add(item2);
				}
			}
			return errors.Count == 0;
		}

		/// <summary>
		/// Exceptions from the wrapped refresh reach the caller, which turns them into
		/// GroupPolicyUpdateFailed errors.
		/// </summary>
		private void Update()
		{
			new HangingMethodWrapper(doGPUpdate, gpUpdateTimeOut).Execute();
		}

		private void doGPUpdate()
		{
			if (LocalMode)
			{
				LocalPolicyEditor.Policy.LocalMachineGPUpdate(wait: true);
			}
			else
			{
				LocalPolicyEditor.Policy.MachineGPUpdate(serverName, Credential, wait: true);
			}
		}
	}
}
