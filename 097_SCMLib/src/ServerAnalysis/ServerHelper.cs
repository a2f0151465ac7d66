/*
 * Resolves identity facts about a Windows server: the local host name, the LSA account and primary
 * domain SIDs, the DNS domain name, the NetBIOS name and the directory objectSid of the computer.
 * CollectNodeInfo is the main path. It opens an LsaPolicy through LsaOpenPolicyWithRetry, which
 * retries only on RPC server unavailable, reads the two SIDs and the DNS domain, then searches the
 * directory by canonical name through ADHelper to get the objectSid, falling back to the NetBIOS
 * name from NetWkstaGetInfo. Lookup failures go to the IExceptionListener instead of being thrown.
 * MachineName keeps its result in the static _machineName, and both local-name lookups run inside
 * HangingMethodWrapper with a limit of 30.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Ellavan.Common;
using SCMLib.Impersonation;
using SCMLib.ServerAnalysis.Native;
using static SCMLib.ServerAnalysis.Native.NativeMethods;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.ServerAnalysis
{
    public partial class ServerHelper
    {
        /// <summary>
        /// Win32 error code that LsaOpenPolicyWithRetry treats as retryable; any other error from
        /// opening the policy is rethrown on the first failure.
        /// </summary>
        public const Int32 RPC_S_SERVER_UNAVAILABLE = 1722;

        /// <summary>
        /// Null until MachineName is first read; after that, MachineName returns this value without
        /// a new lookup, whether it holds the FQDN or the fallback name.
        /// </summary>
        private static string _machineName = null;

        /// <summary>
        /// The SetErrorMode function controls whether the system will handle the specified types of serious errors or whether the process will handle them.
        /// Windows XP/2000: This function is available for Windows XP and Windows 2000.
        /// </summary>
        /// <param name = "errorMode">The process error mode. This parameter can be one or more of the following values.</param>
        /// <returns>
        /// If the function succeeds, the return value is the previous state of the error-mode bit flags.
        /// <para>If the function fails, the return value is zero.</para>
        /// </returns>
        /// <remarks>This function should only be called in situations where some DLL takes a long time to load
        /// or until there is some result from a remote machine busy through NETBIOS.
        /// <para></para>
        /// 1. A process can only call SetErrorMode to modify its own error mode, not the error mode of other processes.
        /// In addition, the mode is set for the entire process. Calling SetErrorMode affects all threads of the calling process,
        /// not just the thread from which it is called.
        /// <para></para>
        /// 2. For example, the following line enables process-level error handling for critical errors and Access Violation: SetErrorMode(SEM_NOALIGNMENTFAULTEXCEPT | SEM_FAILCRITICALERRORS);
        /// </remarks>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern ErrorModes SetErrorMode(ErrorModes mode);

        /// <summary>
        /// Bit flags, so values may be OR-ed together; SYSTEM_DEFAULT is zero and sets none of
        /// them.
        /// </summary>
        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        /// <summary>
        /// Members have no explicit values, so their order gives the numbers passed to
        /// GetComputerNameEx; reordering them would request a different name format.
        /// </summary>
        internal enum COMPUTER_NAME_FORMAT
        {
            ComputerNameNetBIOS,
            ComputerNameDnsHostname,
            ComputerNameDnsDomain,
            ComputerNameDnsFullyQualified,
            ComputerNamePhysicalNetBIOS,
            ComputerNamePhysicalDnsHostname,
            ComputerNamePhysicalDnsDomain,
            ComputerNamePhysicalDnsFullyQualified,
            ComputerNameMax
        } ;

        /// <summary>
        /// Takes a raw IntPtr buffer, so the caller allocates and frees it; because SetLastError is
        /// true, a false return can be explained with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool GetComputerNameEx(COMPUTER_NAME_FORMAT NameType, IntPtr lpBuffer, ref int lpnSize);

        /// <summary>
        /// The first read resolves the physical DNS fully qualified name under
        /// HangingMethodWrapper; if Execute throws, it traces the error and uses
        /// Environment.MachineName instead.
        /// </summary>
        public static string MachineName
        {
            get
            {
                Exception ex;
                if (null != _machineName)
                {
                    return _machineName;
                }
                // The delegate writes the static field itself, so a successful run both returns
                // and caches the FQDN.
                var hmw = new HangingMethodWrapper(delegate ()
                    {
                        _machineName = GetLocalFqdn();
                    },
                    30);
                try
                {
                    hmw.Execute();
                }
                catch (Exception e)
                {
                    // The fallback name is cached too, so later reads never retry the FQDN lookup.
                    ex = e;
                    Tracer.TraceFormatInfo("ServerHelper.MachineName {0}", ex);
                    _machineName = System.Environment.MachineName;
                }

                return _machineName;
            }
        }

        /// <summary>
        /// Get current local machine name
        /// </summary>
        /// <returns>Current local machine name in format as returned by Environment.MachineName</returns>
        public static string GetServer()
        {
            // Starts from Environment.MachineName, so a name is still returned if the FQDN lookup
            // fails; if that call throws InvalidOperationException, the result stays the empty
            // string.
            var ret = string.Empty;

            try
            {
                ret = System.Environment.MachineName;
            }
            catch (InvalidOperationException iox)
            {
            }

            // Unlike MachineName, nothing is cached, so every call repeats the lookup.
            var hmw = new HangingMethodWrapper(
                delegate()
                {
                    ret = GetLocalFqdn();
                },
                30);

            try
            {
                // On success, ret is replaced by the FQDN; on an exception, it keeps the
                // Environment.MachineName value and the error is only traced.
                hmw.Execute();
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("ServerHelper.GetServer = {0}", ex);
            }

            return ret;
        }

        /// <summary>
        /// Returns the first discovery error whose runtime type is exactly the type of
        /// validationError, so subclasses do not match, and otherwise returns validationError
        /// itself. Example: for a list holding a TimeoutException and a Win32Exception, and a
        /// Win32Exception validation error, it returns the list's Win32Exception instance. An empty
        /// list yields validationError.
        /// </summary>
        public static Exception MatchErrors(List<Exception> discoveryErrors, Exception validationError)
        {
            Exception ret = discoveryErrors.Find(
                delegate(Exception ex)
                {
                    return validationError.GetType() == ex.GetType();
                });
            
            if (null == ret)
            {
                ret = validationError;
            }

            return ret;
        }

        /// <summary>
        /// Collects the info about the node server details.
        /// Namely, Account domain SID, PrimaryDomainSid and
        /// fqdn for the domain
        /// </summary>
        public static BaseNode CollectNodeInfo(string serverName, ServerDiscoveryOptions opt, IExceptionListener inel)
        {
            var node = new BaseNode();
            
            node.ServerData.ServerName = serverName;

            // The policy handle is opened inside LsaOpenPolicyWithRetry, and the object is
            // disposed in the finally below whether or not the open succeeded.
            var policy = new LsaPolicy(serverName);
            try
            {
                // If opening fails, control jumps to the outer catch. Once it is open, each of the
                // three reads has its own try, so one failure does not prevent the other two.
                LsaOpenPolicyWithRetry(policy, opt);

                try
                {
                    node.ServerData.AccountDomainSid = GetAccountDomainSid(policy);
                }
                catch (Exception e)
                {
                    inel.OnError(new AccountDomainSidException(e));
                }

                try
                {
                    node.ServerData.PrimaryDomainSid = GetPrimaryDomainSid(policy);
                }
                catch (Exception e)
                {
                    inel.OnError(new PrimaryDomainSidException(e));
                }

                try
                {
                    node.ServerData.DomainDnsName = GetDomainDnsName(policy);
                }
                catch (Exception e)
                {
                    inel.OnError(new PrimaryDomainException(e));
                }

            }
            catch (Exception e)
            {
                // An open failure means none of the three values can be read, so the same cause is
                // reported once for each value.
                inel.OnError(new AccountDomainSidException(e)); 
                inel.OnError(new PrimaryDomainSidException(e));
                inel.OnError(new PrimaryDomainException(e));
            }
            finally
            {
                policy.Dispose();
            }

            // The directory search needs the DNS domain, so without it the method goes straight to
            // the NetBIOS fallback below.
            if (!string.IsNullOrEmpty(node.ServerData.DomainDnsName))
            {
                var adh = new ADHelper();

                string shortHostName;
                // Strips the domain suffix to get the short host name. Example: ServerName
                // "app1.dom.test" with domain "dom.test" has the suffix ".dom.test" of length 9,
                // so Remove(13 - 9) leaves "app1". A name without that suffix, such as an IP
                // string, is used as is.
                if (node.ServerData.ServerName.EndsWith("." + node.ServerData.DomainDnsName, StringComparison.OrdinalIgnoreCase))
                {
                    shortHostName = node.ServerData.ServerName.Remove(node.ServerData.ServerName.Length - ("." + node.ServerData.DomainDnsName).Length);
                }
                else
                {
                    shortHostName = node.ServerData.ServerName;
                }
                
                try
                {
                    ICollection collection;

                    // SecurityIdentifier equality compares SID values. Equal SIDs, including both
                    // null when both reads failed, select the search scoped by the server name;
                    // otherwise the search is scoped to the DNS domain.
                    if (node.ServerData.AccountDomainSid == node.ServerData.PrimaryDomainSid)
                    {
                        // local account

                        collection = adh.SearchByCanonicalName(shortHostName, node.ServerData.ServerName);
                    }
                    else
                    {
                        // domain account

                        collection = adh.SearchByCanonicalName(shortHostName, DirectoryContextType.Domain, node.ServerData.DomainDnsName);
                    }

                    // Each result overwrites ServerSid, so with several matches the last one wins.
                    // A result of another type leaves properties null, and GetObjectSidProperty
                    // then returns null, clearing any earlier SID.
                    foreach (var obj in collection)
                    {
                        IDictionary properties = null;

                        if (obj is SearchResult)
                        {
                            properties = ((SearchResult) obj).Properties;
                        }
                        else if (obj is SearchResultEntry)
                        {
                            properties = ((SearchResultEntry) obj).Attributes;
                        }

                        node.ServerData.ServerSid = GetObjectSidProperty(properties);

                        node.ServerData.NetBiosName = shortHostName;
                    }

                    // No match for the stripped name: retry the same scoped search using the
                    // NetBIOS name reported by the server itself. If that query fails, it is
                    // reported and the second search is skipped.
                    if (collection.Count == 0)
                    {
                        // object with specified server name not found, probably to miss of master page on remote server

                        try
                        {
                            node.ServerData.NetBiosName = GetServerNetBiosName(serverName);
                        }
                        catch (Exception netbiosException)
                        {
                            inel.OnError(new NetbiosNameException(netbiosException));
                        }

                        if (!string.IsNullOrEmpty(node.ServerData.NetBiosName))
                        {
                            shortHostName = node.ServerData.NetBiosName;

                            if (node.ServerData.AccountDomainSid == node.ServerData.PrimaryDomainSid)
                            {
                                // local account

                                collection = adh.SearchByCanonicalName(shortHostName, node.ServerData.ServerName);
                            }
                            else
                            {
                                // domain account

                                collection = adh.SearchByCanonicalName(shortHostName, DirectoryContextType.Domain, node.ServerData.DomainDnsName);
                            }

                            foreach (var obj in collection)
                            {
                                IDictionary properties = null;

                                if (obj is SearchResult)
                                {
                                    properties = ((SearchResult) obj).Properties;
                                }
                                else if (obj is SearchResultEntry)
                                {
                                    properties = ((SearchResultEntry) obj).Attributes;
                                }

                                node.ServerData.ServerSid = GetObjectSidProperty(properties);
                            }
                        }
                    }
                }
                catch (Exception adle)
                {
                    // Any search error, including one from the retry, is reported as
                    // AdLookupException; ServerSid keeps whatever value was set before the error.
                    inel.OnError(new AdLookupException(adle));
                }
            }

            // Covers every case where no SID was found (no DNS domain, search failure, no
            // objectSid). This may repeat the NetWkstaGetInfo call made above and report a second
            // NetbiosNameException.
            if (node.ServerData.ServerSid == null)
            {
                try
                {
                    node.ServerData.NetBiosName = GetServerNetBiosName(serverName);
                }
                catch (Exception netbiosException)
                {
                    inel.OnError(new NetbiosNameException(netbiosException));
                }
            }

            // Fields that could not be resolved stay at their defaults, so callers must check
            // ServerSid, the domain SIDs and the names for null.
            return node;
        }

        /// <summary>
        /// Retrives account domain sid
        /// </summary>
        /// <param name="policy">An open Lsa policy instance</param>
        public static SecurityIdentifier GetAccountDomainSid(LsaPolicy policy)
        {
            return GetDomainSid(policy, typeof (POLICY_ACCOUNT_DOMAIN_INFO));
        }

        /// <summary>
        /// Retrives primary domain sid
        /// </summary>
        /// <param name="policy">An open Lsa policy instance</param>
        public static SecurityIdentifier GetPrimaryDomainSid(LsaPolicy policy)
        {
            return GetDomainSid(policy, typeof (POLICY_PRIMARY_DOMAIN_INFO));
        }

        /// <summary>
        /// Gets machine's domain SID
        /// </summary>
        /// <param name="policy">An open Lsa policy instance</param>
        /// <param name="sidType">Type of information to retrieve</param>
        /// <returns> SecurityIdentifier </returns>
        public static SecurityIdentifier GetDomainSid(LsaPolicy policy, Type sidType)
        {
            // sidType picks both the LSA information class and the structure layout. Any type
            // other than the two handled ones still queries account domain information, but
            // neither parse branch runs, so the result is null.
            SecurityIdentifier ret = null;
            POLICY_INFORMATION_CLASS lsaInfoType = POLICY_INFORMATION_CLASS.PolicyAccountDomainInformation;
            if (sidType == typeof (POLICY_ACCOUNT_DOMAIN_INFO))
            {
                lsaInfoType = POLICY_INFORMATION_CLASS.PolicyAccountDomainInformation;
            }
            else if (sidType == typeof (POLICY_PRIMARY_DOMAIN_INFO))
            {
                lsaInfoType = POLICY_INFORMATION_CLASS.PolicyPrimaryDomainInformation;
            }
            // A zero pointer from GetLsaInfo yields a null SID.
            IntPtr Lsa = policy.GetLsaInfo(lsaInfoType);
            if (Lsa != IntPtr.Zero)
            {
                if (sidType == typeof (POLICY_ACCOUNT_DOMAIN_INFO))
                {
                    var info = (POLICY_ACCOUNT_DOMAIN_INFO) Marshal.PtrToStructure(Lsa,
                                                                                   typeof (
                                                                                       POLICY_ACCOUNT_DOMAIN_INFO));
                    if (IntPtr.Zero != info.DomainSid)
                    {
                        // The SecurityIdentifier is built before LsaFreeMemory runs below, because
                        // info.DomainSid points into the LSA buffer.
                        ret = new SecurityIdentifier(info.DomainSid);
                    }
                }
                else if (sidType == typeof (POLICY_PRIMARY_DOMAIN_INFO))
                {
                    var info = (POLICY_PRIMARY_DOMAIN_INFO) Marshal.PtrToStructure(Lsa,
                                                                                   typeof (
                                                                                       POLICY_PRIMARY_DOMAIN_INFO));
                    if (IntPtr.Zero != info.Sid)
                    {
                        ret = new SecurityIdentifier(info.Sid);
                    }
                }
                // Freed only on the non-zero path, after both parse branches, so the buffer is
                // released once whichever branch ran.
                AdvApiWrapper.LsaFreeMemory(Lsa);
            }
            return ret;
        }

        /// <summary>
        /// Gets machine's domain DNS name
        /// </summary>
        /// <param name="policy">An open Lsa policy instance</param>
        /// <returns> string </returns>
        public static string GetDomainDnsName(LsaPolicy policy)
        {
            string ret = null;
            POLICY_INFORMATION_CLASS lsaInfoType = POLICY_INFORMATION_CLASS.PolicyDnsDomainInformation;
            IntPtr Lsa = policy.GetLsaInfo(lsaInfoType);
            if (Lsa != IntPtr.Zero)
            {
                var info = (POLICY_DNS_DOMAIN_INFO) Marshal.PtrToStructure(Lsa, typeof (POLICY_DNS_DOMAIN_INFO));
                if (IntPtr.Zero != info.DnsDomainName.Buffer)
                {
                    // The Length of an LSA UNICODE_STRING counts bytes and the buffer need not be
                    // null-terminated, so it is halved to a character count. Example: Length 16
                    // reads 8 characters.
                    ret = Marshal.PtrToStringUni(info.DnsDomainName.Buffer,
                                                 info.DnsDomainName.Length/2);
                }
                AdvApiWrapper.LsaFreeMemory(Lsa);
            }
            return ret;
        }

        public static SecurityIdentifier LookupAccountName(string serverName, string accountName)
        {
            // A 0x7fff-byte SID buffer and a 255-character domain buffer; cbSid and
            // domainNameLength are passed by reference so the API can report the sizes it used.
            var accountSID = new byte[0x7fff];
            var referencedDomainName = new StringBuilder(0xff);
            uint domainNameLength = 0xff;
            SID_NAME_USE peUse;
            uint cbSid = (uint) accountSID.Length;

            // On failure, the last Win32 error is thrown as Win32Exception. The referenced domain
            // and peUse are not returned.
            if (!AdvApiWrapper.LookupAccountName(serverName, accountName, accountSID, ref cbSid, referencedDomainName,
                                                 ref domainNameLength, out peUse))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            
            // The SecurityIdentifier reads the SID length from the SID's own header at offset 0,
            // so the unused tail of the large buffer is ignored.
            return new SecurityIdentifier(accountSID, 0);
        }

        public static SecurityIdentifier SetRidToSid(SecurityIdentifier sid, Int32 newRid)
        {
            // Replaces the last sub-authority, the RID, keeping the rest of the SID. Example:
            // S-1-5-21-x-y-z-1001 with newRid 500 becomes S-1-5-21-x-y-z-500.
            var sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);

            // GetSidSubAuthority works on a native SID pointer, so the binary form is copied into
            // unmanaged memory first.
            var psid = Marshal.AllocHGlobal(sidBytes.Length);
            Marshal.Copy(sidBytes, 0, psid, sidBytes.Length);

            var indexPtr = AdvApiWrapper.GetSidSubAuthorityCount(psid);
            // The index of the last sub-authority is the count minus one.
            var index = Marshal.ReadInt32(indexPtr) - 1;

            IntPtr ptrSubAuthority = AdvApiWrapper.GetSidSubAuthority(psid, index);
            Marshal.WriteInt32(ptrSubAuthority, newRid);

            // The new SID is built from the edited native copy before that memory is freed;
            // reversing these two lines would read freed memory.
            var newSid = new SecurityIdentifier(psid);
            Marshal.FreeHGlobal(psid);

            return newSid;
        }

        /// <summary>
        /// Retrives server netbios name for given server name
        /// </summary>
        /// <param name="serverName">FQDN or IPv4 string</param>
        /// <returns>server netbios name or null</returns>
        public static string GetServerNetBiosName(string serverName)
        {
            // Level 100 returns a WKSTA_INFO_100, whose computer name field is the NetBIOS name. A
            // non-zero status is thrown as Win32Exception instead of returning null.
            IntPtr serverInfoPtr;
            uint level = 100;

            int lastError = NetApiWrapper.NetWkstaGetInfo(serverName, level, out serverInfoPtr);
            if (lastError != 0)
            {
                throw new Win32Exception(lastError);
            }
            
            var wki = (WKSTA_INFO_100)Marshal.PtrToStructure(serverInfoPtr,
                                                             typeof(WKSTA_INFO_100));
            string ret = Marshal.PtrToStringAuto(wki.ComputerName);

            // The string is copied out before the NetApi buffer is released.
            NetApiWrapper.NetApiBufferFree(serverInfoPtr);

            return ret;
        }


        /// <summary>
        /// Retrives server fully-qualified domain name of localhost
        /// </summary>
        public static string GetLocalFqdn()
        {
            string ret;

            // The buffer is always freed in the finally block, including when GetComputerNameEx
            // fails and a Win32Exception is thrown.
            int size = 260;
            var p = Marshal.AllocHGlobal(size);
            try
            {
                // The physical DNS fully qualified format asks for the host name plus DNS domain
                // of the physical machine.
                if (!GetComputerNameEx(COMPUTER_NAME_FORMAT.ComputerNamePhysicalDnsFullyQualified, p, ref size))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                ret = Marshal.PtrToStringAuto(p);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }

            return ret;
        }

        /// <summary>
        /// Check if locahost
        /// </summary>
        public static bool CheckLocalHost(BaseNode node)
        {
            try
            {
				// Runs a full node discovery for the local FQDN with no LSA retries. Errors
				// reported to DummyExceptionListener are not passed on, so each call costs LSA,
				// directory and workstation queries.
				BaseNode localnode = ServerHelper.CollectNodeInfo(GetLocalFqdn(), ServerDiscoveryOptions.NoRetry, new DummyExceptionListener());
     
				// The comparison uses NodeComparerByServerSidOrServerName, so a match may come
				// from the server SID or the server name.
				bool result = new NodeComparerByServerSidOrServerName<BaseNode>().Equals(localnode, node);

 				return result;
            }
            catch (Exception ex)
            {
                // Any exception during discovery or comparison is treated as not local.
                return false;
            }
        }

        /// <summary>
        /// Check if locahost
        /// </summary>
        [Obsolete("use overloaded method with BaseNode parameter")]
        public bool CheckLocalHost(ServerData sd)
        {
            // Returns false for every input; the static overload taking a BaseNode performs the
            // real check.
            return false;
        }

        internal static bool CheckWmiLocalHost(string server, NetworkCredential credentials)
        {
            // Null credentials are taken to mean a local connection, so the method returns true
            // without connecting.
            if (null == credentials)
            {
                return true;
            }

            var connection = new ManagementScope(string.Format(@"\\{0}\root\cimv2", server), null);
            var co = new ConnectionOptions();
            co.Impersonation = ImpersonationLevel.Impersonate;
            co.EnablePrivileges = true;

            // Explicit user name, password and PacketPrivacy are set only for non-service
            // accounts; service accounts connect with the process identity.
            if (null != credentials && !ImpersonateHelper.IsServiceAccount(credentials))
            {
                co.Username = credentials.UserName;
                co.Password = credentials.Password;
                co.Authentication = AuthenticationLevel.PacketPrivacy;
            }

            connection.Options = co;
            try
            {
                connection.Connect();
            }
            catch (Exception ex)
            {
                ManagementException me = ex as ManagementException;
                // WMI refuses explicit user credentials on a local connection with
                // LocalCredentials, so that specific failure identifies the local host.
                if (null != me && ManagementStatus.LocalCredentials == me.ErrorCode)
                {
                    return true;
                }
            }
            // A successful connect or any other failure both mean the target is not recognised as
            // local.
            return false;
        }

        private static void LsaOpenPolicyWithRetry(LsaPolicy policy, ServerDiscoveryOptions options)
        {
            Exception exc;
            // Backoff state: suspend grows geometrically and retries counts failures. Example:
            // InitialSuspendMs 500, SuspendMultiplier 2 and LsaOpenHandleRetryCount 3 wait 500,
            // 1000 and 2000 ms, and the fourth failure is rethrown.
            var suspend = options.InitialSuspendMs;
            var retries = 0;
            while (true)
            {
                try
                {
                    policy.DangerousGetHandle();
                    break;
                }
                catch (Exception ex)
                {
                    exc = ex;
                    var w32Exc = exc as Win32Exception;

                    // Only a Win32Exception with code 1722 is retried, and only while retries
                    // stays below the configured count; zero retries means the first failure is
                    // thrown.
                    if (null != w32Exc && w32Exc.NativeErrorCode == RPC_S_SERVER_UNAVAILABLE && retries < options.LsaOpenHandleRetryCount)
                    {
                        Tracer.TraceFormatInfo(
                            "LsaOpenPolicy failed when collecting node analysis results. Retry server status analysis for ({0}). Error text: \"{1}\", current suspend={2}, retryCount={3}, maxRetryCount={4}",
                            policy.ServerName, exc.Message, suspend, retries + 1, options.LsaOpenHandleRetryCount);
                        retries ++;
                        // Join on the current thread blocks it for suspend milliseconds, working
                        // as a sleep.
                        Thread.CurrentThread.Join(suspend);
                        suspend *= options.SuspendMultiplier;
                        continue;
                    }

                    // A bare throw keeps the original stack trace of the LSA failure.
                    throw;
                }
            }
        }

        private static IList<T> GetValueOnKeyIgnoreCase<T>(IDictionary dict, string key)
        {
            var ret = new List<T>();

            // Copies the entries into a case-insensitive dictionary. Keys that differ only in case
            // overwrite each other, and the later key wins.
            var d = new Dictionary<string, ICollection>(StringComparer.OrdinalIgnoreCase);

            foreach (string k in dict.Keys)
            {
                // Each value must be an ICollection and each key a string, or the cast throws.
                d[k] = (ICollection)dict[k];
            }

            if (d.ContainsKey(key))
            {
                // Each item is cast to T; a missing key gives an empty list, not null.
                foreach (T item in d[key])
                {
                    ret.Add(item);
                }
            }

            return ret;
        }

        /// <summary>
        /// The objectSid of a directory search result (SearchResult.Properties or
        /// SearchResultEntry.Attributes), or null when it has none.
        /// </summary>
        public static SecurityIdentifier GetObjectSidProperty(IDictionary properties)
        {
            // A null dictionary returns null so callers can pass unmatched result types directly.
            if (properties == null)
                return null;
            foreach (DictionaryEntry entry in properties)
            {
                if (!string.Equals(entry.Key as string, "objectSid", StringComparison.OrdinalIgnoreCase))
                    continue;
                // The key match ignores case. The first byte[] value is parsed as a SID from
                // offset 0, and values of other types are skipped.
                foreach (object value in (IEnumerable)entry.Value)
                {
                    if (value is byte[] bytes)
                        return new SecurityIdentifier(bytes, 0);
                }
            }
            return null;
        }
    }
}
