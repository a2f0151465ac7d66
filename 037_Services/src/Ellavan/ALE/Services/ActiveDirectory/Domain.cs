/*
 * Wraps one Active Directory domain, resolved at construction either from a domain name and
 * credentials or from a user name plus optional admin credentials. Each public constructor chains
 * to the private one for its dependencies, then builds the forest through a CreateForest overload
 * that also sets Context as a side effect, so Context is ready before the constructor's log line
 * reads it. The user-based path checks the user's domain part against the forest's domain names
 * and UPN suffixes, then scans the domains for one holding the user. GetLockoutOriginatingServer
 * reads the user's lockoutTime replication metadata from domain controllers and falls back to the
 * PDC. Dispose hands the forest back to the factory that made it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.ActiveDirectory.Queries;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using ActiveDirectoryDomain = System.DirectoryServices.ActiveDirectory.Domain;
using ActiveDirectoryDomainController = System.DirectoryServices.ActiveDirectory.DomainController;
using ActiveDirectoryForest = System.DirectoryServices.ActiveDirectory.Forest;
using AttributeMetadata = System.DirectoryServices.ActiveDirectory.AttributeMetadata;
using DirectoryContext = System.DirectoryServices.ActiveDirectory.DirectoryContext;
using DirectoryContextType = System.DirectoryServices.ActiveDirectory.DirectoryContextType;
using DirectoryEntry = System.DirectoryServices.DirectoryEntry;
using DirectoryServicesProtocolsExceptions = System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException;
using DomainServicesProtocolsExceptions = System.DirectoryServices.ActiveDirectory.ActiveDirectoryServerDownException;
using DomainServicesOperationExceptions = System.DirectoryServices.ActiveDirectory.ActiveDirectoryOperationException;

namespace Ellavan.ALE.Services.ActiveDirectory
{
    /// <summary>
    /// Each instance owns a forest obtained from the forest factory, so it must be disposed for
    /// that forest to be released.
    /// </summary>
    internal class Domain : IDomain, IDisposable
    {
        private readonly IUserManager _userManager;
        private readonly IPrincipalContextProvider _adService;
        private readonly IActiveDirectoryManager _adManager;
        private readonly IForestFactory _forestCreator;
        /// <summary>
        /// Not readonly because CreateForest or GetADDomainByUser assigns it during construction,
        /// after the chained constructor has already run.
        /// </summary>
        private ActiveDirectoryContext _context;
        private readonly IForest _forest;

        /// <summary>
        /// Context ends up holding the domain's DNS name, its NetBIOS name (or the DNS name when
        /// that lookup finds nothing) and the given credentials.
        /// </summary>
        public Domain(string domainName, Credentials credentials, IUserManager userManager, IPrincipalContextProvider adService, IActiveDirectoryManager adManager, IForestFactory forestCreator)
            : this(userManager, adService, adManager, forestCreator)
        {
            _forest = CreateForest(domainName, credentials);
            Logger.Debug("AD Domain object has been successfully initialized for " + Context.DomainName + " domain.");
        }

        /// <summary>
        /// An empty adminName means the current forest and current credentials are used;
        /// construction throws unless some domain in the forest holds the user.
        /// </summary>
        public Domain(UserName userName, string adminName, string adminPassword, IUserManager userManager, IPrincipalContextProvider adService, IActiveDirectoryManager adManager, IForestFactory forestCreator)
            : this(userManager, adService, adManager, forestCreator)
        {
            _forest = CreateForest(userName, adminName, adminPassword);
            Logger.Debug("AD Domain object has been successfully initialized for " + Context.DomainName + " domain.");
        }

        /// <summary>
        /// Only stores dependencies and makes no directory calls; _forest and Context are filled by
        /// the public constructors.
        /// </summary>
        private Domain(IUserManager userManager, IPrincipalContextProvider adService, IActiveDirectoryManager adManager, IForestFactory forestCreator)
        {
            _userManager = userManager;
            _adService = adService;
            _adManager = adManager;
            _forestCreator = forestCreator;
        }

        public ActiveDirectoryContext Context
        {
            get
            {
                return _context;
            }
            private set
            {
                _context = value;
            }
        }

        public IForest Forest
        {
            get
            {
                return _forest;
            }
        }

        /// <summary>
        /// The forest is released through the same factory that created it.
        /// </summary>
        public void Dispose()
        {
            _forestCreator.Release(Forest);
        }

        /// <summary>
        /// The forest's controllers are filtered by this domain's DNS name.
        /// </summary>
        public IEnumerable<Computer> GetDomainControllers()
        {
            return Forest.GetDomainControllers(Context.DomainName);
        }

        /// <summary>
        /// Returns the PDC whenever no controller yields lockoutTime metadata, the originating
        /// server is empty, or that server matches none of the domain's known controllers.
        /// </summary>
        public Computer GetLockoutOriginatingServer(User user)
        {
            Logger.Debug("Getting lockoutTime metadata.");

            // The user manager returns an owner along with the entry, and the finally block
            // disposes that owner on every exit path.
            IDisposable entryOwner;
            DirectoryEntry entry = (DirectoryEntry)_userManager.GetUserEntry(user, Context.AdminCredentials, out entryOwner);
            try
            {
                // Keeps the entry path from the first case-insensitive match of a decoded marker
                // onward, with escaped symbols removed, as the object path for
                // GetReplicationMetadata. If the marker is absent, IndexOf gives -1, and the
                // resulting Substring exception is not among the wrapped types, so it propagates
                // as is.
                string userPath = ActiveDirectoryExtensions.RemoveEscapedSymbols(entry.Path.Substring(entry.Path.IndexOf(StringDecoder.GetString(1751749629), StringComparison.OrdinalIgnoreCase)));

                DirectoryContext context = _adService.GetDirectoryContext(Context.DomainName, Context.AdminCredentials, DirectoryContextType.Domain);

                using (var adDomain = ActiveDirectoryDomain.GetDomain(context))
                {
                    // One located controller is tried first; only if that fails is every
                    // controller in the domain tried in enumeration order, stopping at the first
                    // success, so the located one may be queried twice.
                    var dc = ActiveDirectoryDomainController.FindOne(context);

                    AttributeMetadata lockoutTime;
                    if (!GetLockoutTimeMetadata(userPath, dc, out lockoutTime))
                    {
                        foreach (ActiveDirectoryDomainController domainController in adDomain.DomainControllers.Cast<ActiveDirectoryDomainController>())
                        {
                            if (GetLockoutTimeMetadata(userPath, domainController, out lockoutTime))
                                break;
                        }
                    }

                    // lockoutTime is still null here when every controller failed.
                    if (lockoutTime != null && !String.IsNullOrEmpty(lockoutTime.OriginatingServer))
                    {
                        // The originating server name is matched against controller host names
                        // with IsEqual; a server outside this domain's list leads to the PDC
                        // fallback.
                        var lockoutServer = GetDomainControllers().FirstOrDefault(r => r.HostName.IsEqual(lockoutTime.OriginatingServer));
                        if (lockoutServer != null)
                        {
                            Logger.Debug("Lockout was originated on: " + lockoutTime.OriginatingServer);
                            return lockoutServer;
                        }
                    }

                    return this.GetPDC();
                }
            }
            catch (Exception ex) when (ex is DomainServicesProtocolsExceptions || ex is DirectoryServicesProtocolsExceptions || ex is DomainServicesOperationExceptions)
            {
                // Only the three directory exception types are wrapped, with a message formatted
                // with the domain name; anything else propagates unchanged.
                throw new ServiceException(ErrorMessages.GetResourceString45().AsFormat(Context.DomainName), ex);
            }
            finally
            {
                entryOwner.Dispose();
            }
        }

        private string GetNetbiosName(
            ActiveDirectoryDomain domain,
            SettingsHolder rootDSE,
            Credentials credentials)
        {
            IQueryObject foundObject = null;
            DirectoryEntry domainEntry = domain.GetDirectoryEntry();

            using (var adQuery = _adManager.Query("LDAP://" + domain.Name + "/" + rootDSE.GetFirstValue(), credentials, new[] { StringDecoder.GetString(1751749542) }))
            {
                foundObject = adQuery.Clause.And(Criteria.Equals(StringDecoder.GetString(1751749524), StringDecoder.GetString(1751748735)))
                  .And(Criteria.Equals(StringDecoder.GetString(1751748712), domainEntry.Path.Replace("LDAP://", string.Empty).Replace(domain.Name + "/", string.Empty)))
                  .ExecuteForOne();

                if (foundObject != null)
                {
                    string netbiosName = foundObject.GetValue<string>(StringDecoder.GetString(1751749542));
                    Logger.Debug("Found NetbiosName \"" + netbiosName + "\"");
                    return netbiosName;
                }

                return null;
            }
        }

        /// <summary>
        /// True means the metadata call succeeded, even if the lookup gave null. ArgumentException
        /// and the listed directory and access errors give false, logged at debug level for the
        /// latter; other exceptions propagate.
        /// </summary>
        private bool GetLockoutTimeMetadata(string userPath, ActiveDirectoryDomainController dc, out AttributeMetadata lockoutTime)
        {
            Logger.Debug("It will be tried to get lockoutTime from " + dc.Name + " with path: " + userPath + ".");
            // The out value must be assigned before any return, including the catch paths.
            lockoutTime = null;
            try
            {
                var metadata = dc.GetReplicationMetadata(userPath);
                lockoutTime = metadata["lockoutTime"];
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (Exception ex) when (ex is DomainServicesProtocolsExceptions || ex is DirectoryServicesProtocolsExceptions || ex is DomainServicesOperationExceptions || ex is UnauthorizedAccessException)
            {
                Logger.Debug(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the domain to read its server info, forest name and NetBIOS name, and sets
        /// Context. It then opens the forest to build a ProbeRequest holding the forest name, root
        /// server info and every domain name, from which the factory creates the IForest.
        /// </summary>
        private IForest CreateForest(string domainName, Credentials credentials)
        {
            Logger.Debug(string.Format("Setip server : {0}, credentails : {1}", domainName, credentials.User.NTAccount));
            try
            {
                SettingsHolder domainRootDSE = null;
                string forestName;
                using (ActiveDirectoryDomain domain = ActiveDirectoryDomain.GetDomain(_adService.GetDirectoryContext(domainName, credentials, DirectoryContextType.Domain)))
                {
                    domainRootDSE = _adService.GetServerInfo(domain.Name, credentials);
                    forestName = domain.Forest.Name;
                    string netbiosName = GetNetbiosName(domain, domainRootDSE, credentials) ?? domain.Name;
                    this.Context = new ActiveDirectoryContext(domain.Name, netbiosName, credentials);
                }

                using (ActiveDirectoryForest forest = ActiveDirectoryForest.GetForest(
                        _adService.GetDirectoryContext(forestName, credentials, DirectoryContextType.Forest)))
                {
                    // When the domain is the forest root, its server info is reused instead of
                    // fetched again; the comparison is ordinal and case-sensitive, so a case
                    // difference causes a second fetch.
                    var forestRootDSE = forestName == Context.DomainName ? domainRootDSE : _adService.GetServerInfo(forestName, credentials);

                    ProbeRequest forestor = new ProbeRequest(
                        forestName, forestRootDSE,
                        forest.Domains.Cast<ActiveDirectoryDomain>().Select(r => r.Name));

                    // The created forest is the one Dispose later returns to _forestCreator.
                    return Utils.CreateUsingCastleFactory<IForest>(() => _forestCreator.Create(forestor, credentials));
                }
            }
            catch (Exception ex) when (ex is DomainServicesProtocolsExceptions || ex is DirectoryServicesProtocolsExceptions ||
                                       ex is DomainServicesOperationExceptions ||
                                       ex is System.Security.Authentication.AuthenticationException)
            {
                // The message uses the name as passed in, not the resolved DNS name.
                throw new ServiceException(ErrorMessages.GetResourceString45().AsFormat(domainName), ex);
            }
        }

        private IForest CreateForest(UserName userName, string adminName, string adminPassword)
        {
            Logger.Debug("Setting up forest for user:" + (String.IsNullOrEmpty(adminName) ? "default" : adminName) + ".");
            ActiveDirectoryForest forest = null;
            Credentials adminCredentials = null;
            try
            {
                // With no admin name, the caller's current credentials and the current forest are
                // used; otherwise the forest is opened with the given name and password, which are
                // then authenticated against that forest.
                if (String.IsNullOrEmpty(adminName))
                {
                    adminCredentials = _userManager.GetCurrentCredentials();
                    forest = ActiveDirectoryForest.GetCurrentForest();
                }
                else
                {
                    forest = ActiveDirectoryForest.GetForest(new DirectoryContext(DirectoryContextType.Forest, adminName, adminPassword));
                    adminCredentials = _userManager.Authentificate(forest.Name, UserName.Parse(adminName), adminPassword);
                }

                // This server info is shared by GetADDomainByUser for the UPN suffix query and for
                // the forest root domain.
                SettingsHolder forestRootDSE = _adService.GetServerInfo(forest.Name, adminCredentials);
                ActiveDirectoryDomain domain = GetADDomainByUser(userName, forest, forestRootDSE, adminCredentials);
                // The probe is built from the matched domain's forest and the full list of its
                // domain names.
                var forestor = new ProbeRequest(domain.Forest.Name, forestRootDSE,
                    domain.Forest.Domains.Cast<ActiveDirectoryDomain>().Select(r => r.Name));

                return Utils.CreateUsingCastleFactory<IForest>(() => _forestCreator.Create(forestor, adminCredentials));
            }
            catch (Exception ex) when (ex is DomainServicesProtocolsExceptions || ex is DirectoryServicesProtocolsExceptions ||
                           ex is DomainServicesOperationExceptions ||
                           ex is System.Security.Authentication.AuthenticationException)
            {
                // AccountException and ServiceException thrown by GetADDomainByUser are not in
                // this filter, so they reach the caller unwrapped.
                throw new ServiceException(ErrorMessages.GetResourceString43(), ex);
            }
        }

        /// <summary>
        /// Reports true when the user lookup succeeds or fails with any account error other than
        /// UserNotFound. directoryContext is assigned before the lookup, so it is returned in both
        /// cases. Unlike CreateForest, a null NetBIOS name is passed through without a fallback.
        /// </summary>
        private bool ContainsUser(ActiveDirectoryDomain domain, SettingsHolder domainRootDse, UserName userName, Credentials credentials, out ActiveDirectoryContext directoryContext)
        {
            directoryContext = null;
            try
            {
                var netbiosName = GetNetbiosName(domain, domainRootDse, credentials);
                directoryContext = new ActiveDirectoryContext(domain.Name, netbiosName, credentials);
                _userManager.GetDomainUser(directoryContext, userName);
                return true;
            }
            catch (AccountException error)
            {
                return error.ErrorCode != AccountError.UserNotFound;
            }
        }

        /// <summary>
        /// Reads a decoded multi-valued attribute, as a string array, from the single object at the
        /// forest's rootDSE-derived path.
        /// </summary>
        private IEnumerable<string> GetUpnSuffixes(ActiveDirectoryForest forest, SettingsHolder forestRootDse, Credentials credentials)
        {
            using (var query = _adManager.Query("LDAP://" + forest.Name + "/" + forestRootDse.GetFirstValue(), credentials))
            {
                string[] suffixes = query.ExecuteForOne().GetValue<string[]>(StringDecoder.GetString(1751748963));
                return suffixes;
            }
        }

        private ActiveDirectoryDomain GetADDomainByUser(UserName userName, ActiveDirectoryForest forest, SettingsHolder forestRootDse, Credentials credentials)
        {
            // Materialized once so the list is not enumerated again for the loop; domNames is
            // evaluated lazily from it.
            var domains = forest.Domains.Cast<ActiveDirectoryDomain>().ToList();
            var domNames = domains.Select(r => r.Name);
            var upnSffixes = GetUpnSuffixes(forest, forestRootDse, credentials);

            // The user's domain part must equal a domain DNS name or a UPN suffix under default
            // string equality, so case must match; for example, "ad.example" passes only if that
            // exact string is listed.
            if (domNames.Contains(userName.DomainName) || upnSffixes.Contains(userName.DomainName))
            {
                foreach (var domain in domains)
                {
                    // The forest root domain reuses the forest's server info; the other domains
                    // each fetch their own.
                    SettingsHolder domainRootDse = forestRootDse;
                    if (forest.Name != domain.Name)
                        domainRootDse = _adService.GetServerInfo(domain.Name, credentials);

                    ActiveDirectoryContext context;
                    if (ContainsUser(domain, domainRootDse, userName, credentials, out context))
                    {
                        // The first domain in enumeration order that reports the user wins, and
                        // its context becomes this object's Context.
                        this.Context = context;
                        return domain;
                    }
                }

                // The name matched the forest, but no domain reported the user.
                throw new AccountException(AccountError.UserNotFound);
            }

            // The domain part matched neither a domain name nor a UPN suffix in this forest.
            throw new ServiceException(ErrorMessages.GetResourceString45().AsFormat(userName.DomainName));
        }
    }
}
