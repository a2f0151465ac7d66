/*
 * Collects a NetApp node's domain identity (account domain SID, primary domain SID and domain DNS
 * name) into the node's ServerData. It builds NetApp connection parameters from the provider's
 * settings for the server, opens an LSA policy on it, and reads the system version to pick a path.
 * Clustered systems use a name lookup and a CIFS server enumeration over the NetApp API; other
 * systems use LSA queries. Each value is collected in its own try block, so one failure is
 * reported to the listener without stopping the others. A failure before those blocks reports all
 * three error kinds at once.
 */
using FSCRLib.Domain.Networking;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common;
using FSCRLib.Network;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using FSCRLib.Impl;
using Funcs = FSCRLib.Funcs;

namespace FSCRLib.ServerAnalysis
{
    /// <summary>
    /// Overrides only the domain-information step; all other collection behaviour is inherited from
    /// the Isilon collector.
    /// </summary>
    internal class NetappNodeInfoColector : IsilonNodeInfoColector
    {
        /// <summary>
        /// The provider goes into the inherited insip field, which CollectNodeDomainInfo uses to
        /// fetch NetApp settings by server name.
        /// </summary>
        public NetappNodeInfoColector(INodeServerInfoProvider nodeServerInfoProvider)
        {
            this.insip = nodeServerInfoProvider;
        }

		protected override void CollectNodeDomainInfo(BaseNode baseNode, NetworkCredential netCredentials, IExceptionListener nodeCollectionListener)
		{
			LsaPolicy lsaPolicy = null;

			sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource appFileServerSource =
				insip.GetNetAppSettings(baseNode.ServerData.ServerName);

			// These parameters serve both NaSystem and NaCifsServerEnumerator below.
			NaConnectionParameters connectionParameters =
				ServerInfoCollector.GetNaConnectionParameters(baseNode.ServerData.ServerName, netCredentials, appFileServerSource);

			lsaPolicy = null;

			try
			{
				lsaPolicy = new LsaPolicy(baseNode.ServerData.ServerName);

				NaSystem naSystem = new NaSystem(connectionParameters);
				NaVersion version = naSystem.GetVersion();
				// IsClustered is nullable; a null value is treated as not clustered.
				bool isClustered = version.IsClustered != null && version.IsClustered.Value;

				// The lambda only reads the policy handle and discards it; it runs through
				// HangingMethodWrapper before any LSA query is made.
				var trLsaPolicy = new HangingMethodWrapper(new Executable(() => { var h = lsaPolicy.DangerousGetHandle(); }), 30u);
				trLsaPolicy.Execute();

				try
				{
					// On clustered systems the account domain comes from a lookup of the name
					// "BUILTIN" through the inherited helper; otherwise it is queried from the LSA
					// policy.
					if (isClustered)
					{
						baseNode.ServerData.AccountDomainSid = this.GetAccountDomainViaLookup(
							baseNode.ServerData.ServerName,
							"BUILTIN");
					}
					else
						baseNode.ServerData.AccountDomainSid = ServerHelper.GetAccountDomainSid(lsaPolicy);
				}
				catch (Exception e)
				{
					nodeCollectionListener.OnError(new AccountDomainSidException(e));
				}

				try
				{
					// The primary domain SID comes from the LSA policy on both paths.
					baseNode.ServerData.PrimaryDomainSid = ServerHelper.GetPrimaryDomainSid(lsaPolicy);
				}
				catch (Exception e)
				{
					nodeCollectionListener.OnError(new PrimaryDomainSidException(e));
				}

				try
				{
						if (isClustered)
						{
							NaCifsServerEnumerator enumerator = new NaCifsServerEnumerator(connectionParameters);
							List<NaCifsServerConfig> configs = new List<NaCifsServerConfig>(enumerator.Enumerate());

							// Exactly one CIFS server configuration is required. Zero or several
							// throw, which is reported below as PrimaryDomainException and leaves
							// DomainDnsName unset.
							if (configs.Count != 1)
							{
								throw new InvalidOperationException(Funcs.CurrentCultureFormatter("Unexpected amount of CIFS servers: {0}. Expected 1.", configs.Count));
							}

							baseNode.ServerData.DomainDnsName = configs[0].Domain;
						}
					else
						baseNode.ServerData.DomainDnsName = ServerHelper.GetDomainDnsName(lsaPolicy);
				}
				catch (Exception e)
				{
					nodeCollectionListener.OnError(new PrimaryDomainException(e));
				}
			}
			catch (Exception exc)
			{
				// Reached when creating the policy, reading the version or reading the handle
				// fails. None of the three values was set, so each error kind is reported with the
				// same exception.
				nodeCollectionListener.OnError(new AccountDomainSidException(exc));
			    nodeCollectionListener.OnError(new PrimaryDomainSidException(exc));
			    nodeCollectionListener.OnError(new PrimaryDomainException(exc));
			}
			finally
			{
				// lsaPolicy stays null if its constructor threw.
				if (lsaPolicy != null)
					lsaPolicy.Dispose();
			}
		}
    }
}
