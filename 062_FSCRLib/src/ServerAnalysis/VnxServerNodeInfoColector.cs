/*
 * Fills a node's account domain SID, primary domain SID and domain DNS name, replacing the Windows
 * collector's domain step with an LSA policy and a remote registry read. Each value is read in its
 * own try block, so one failure does not stop the others.
 */
using System;
using System.Net;
using Microsoft.Win32;
using FSCRLib.TaskInfo;

namespace FSCRLib.ServerAnalysis
{
	internal class VnxServerNodeInfoColector : WinServerNodeInfoCollector
	{
		protected override void CollectNodeDomainInfo(BaseNode node, NetworkCredential credentials, IExceptionListener errorListener)
		{
            LsaPolicy lsaPolicy = null;
            try
            {
                lsaPolicy = new LsaPolicy(node.ServerData.ServerName);
                // The handle request runs inside HangingMethodWrapper with 30; if it or opening
                // the policy fails, all three domain errors are reported together, since none of
                // the values can be read.
                var hangThread = new HangingMethodWrapper(delegate
                {
                    lsaPolicy.DangerousGetHandle();
                }, 30);
                hangThread.Execute();

                try
                {
                    node.ServerData.AccountDomainSid = ServerHelper.GetAccountDomainSid(lsaPolicy);
                }
                catch (Exception ex)
                {
                    errorListener.OnError(new AccountDomainSidException(ex));
                }
                try
                {
                    node.ServerData.PrimaryDomainSid = ServerHelper.GetPrimaryDomainSid(lsaPolicy);
                }
                catch (Exception ex)
                {
                    errorListener.OnError(new PrimaryDomainSidException(ex));
                }
                try
                {
                    node.ServerData.DomainDnsName = GetNodeDomainDnsName(node.ServerData.ServerName);
                }
                catch (Exception ex)
                {
                    errorListener.OnError(ex);
                }
            }
            catch(Exception ex)
            {
                errorListener.OnError(new AccountDomainSidException(ex));
                errorListener.OnError(new PrimaryDomainSidException(ex));
                errorListener.OnError(new PrimaryDomainException(ex));
            }
            finally
            {
                // The policy is disposed whether collection succeeded or not.
                if (lsaPolicy != null)
                    lsaPolicy.Dispose();
            }
		}

		/// <summary>
		/// Reads the Domain value under the server's remote HKLM TCP/IP parameters key and returns
		/// null when that value is absent. A missing key throws here, and the caller reports the
		/// error.
		/// </summary>
		private string GetNodeDomainDnsName(string serverName)
		{
			string returnValue = null;

			using (RegistryKey rKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName))
			{
				using (RegistryKey sKey = rKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\"))
				{
					returnValue = (string)sKey.GetValue("Domain");
				}
			}
			return returnValue;
		}


	
	}
}
