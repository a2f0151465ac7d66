/*
 * Collects a node's domain data through an LSA policy opened on the node's server. It reads the
 * account domain SID by looking up the server's system name, and reads the primary domain SID and
 * the DNS domain name from the policy. Each of the three lookups has its own try, so a failure in
 * one is reported and the others still run.
 */
#region Using directive

using System;
using System.Security.Principal;

using FSCRLib.DataCollectors.EventLog;
#endregion

namespace FSCRLib.ServerAnalysis
{
	class IsilonNodeInfoColector: WinServerNodeInfoCollector
	{
		#region Overrides
		
		protected override void CollectNodeDomainInfo(BaseNode node, System.Net.NetworkCredential cred, IExceptionListener errLog)
		{
			LsaPolicy clsLSA = null;

			try
			{
				clsLSA = new LsaPolicy(node.ServerData.ServerName);

				// DangerousGetHandle opens the policy on first use, so this delegate makes the
				// open happen inside HangingMethodWrapper rather than during a later query.
				var clsLSAHandle = new Executable(delegate
													{
// ReSharper disable RedundantAssignment
														nint h = clsLSA.DangerousGetHandle();
// ReSharper restore RedundantAssignment
													});

				HangingMethodWrapper wrapper = new HangingMethodWrapper(clsLSAHandle, 30u);
				wrapper.Execute();

				// Domain SID
				//
				try
				{
					node.ServerData.AccountDomainSid = this.GetAccountDomainViaLookup(node.ServerData.ServerName, node.ServerData.SystemName);
				}
				catch (Exception	err)
				{
					errLog.OnError(err);
				}

				// Primary Domain SID
				//
				try
				{
					node.ServerData.PrimaryDomainSid = ServerHelper.GetPrimaryDomainSid(clsLSA);
				}
				catch (Exception e)
				{
					errLog.OnError(new PrimaryDomainSidException(e));
				}

				// Primary Domain DNS name
				//
				try
				{
					node.ServerData.DomainDnsName = ServerHelper.GetDomainDnsName(clsLSA);
				}
				catch (Exception e)
				{
					errLog.OnError(new PrimaryDomainException(e));
				}
			}
			catch (Exception e)
			{
				// Reached when the policy cannot be created or opened, so all three values are
				// reported as missing.
				errLog.OnError(new AccountDomainSidException(e));
				errLog.OnError(new PrimaryDomainSidException(e));
				errLog.OnError(new PrimaryDomainException(e));
			}
			finally
			{
				if (clsLSA != null)
					clsLSA.Dispose();
			}
		} // protected override void CollectNodeDomainInfo(BaseNode node, NetworkCredential cred, IExceptionListener errLog)
		
		#endregion

		#region Implementation

		protected SecurityIdentifier GetAccountDomainViaLookup(string serverName, string systemName)
		{
			return ServerHelper.LookupAccountName(serverName, systemName).AccountDomainSid;
		}

		#endregion

	} // class IsilonNodeInfoColector: WinServerNodeInfoCollector
}
