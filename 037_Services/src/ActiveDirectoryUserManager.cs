/*
 * Wraps Active Directory account lookups, credential checks, account unlocking and Windows logon
 * impersonation behind IUserManager. Directory queries go through principal contexts from the
 * injected provider, each disposed after use, and each found UserPrincipal is mapped by ToUser
 * into a User whose IsCurrent flag compares against the cached current user's SID. The current
 * user is resolved lazily once and shared across calls under a lock. Authentication first probes
 * LDAP with the given password; on a COM failure, processUnauthorized re-reads the account with
 * the ambient context to report a lockout, disabled or expired state before falling back to a
 * generic error.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using JetBrains.Annotations;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;

internal sealed partial class ActiveDirectoryUserManager : IUserManager
{
	public ActiveDirectoryUserManager([NotNull] IPrincipalContextProvider acctMgmtFactory, [NotNull] IEnvironment env, [NotNull] ISettings settings)
	{
		_acctMgmtFactory = acctMgmtFactory;
		_env = env;
		_settings = settings;
	}

	public Credentials GetCurrentCredentials()
	{
		Logger.Debug("Getting current credentials...");
		// The current user is returned with an empty password, so these credentials carry identity
		// only.
		return new Credentials(GetCurrentUserCached(), string.Empty);
	}

	public User GetDomainUser([NotNull] ActiveDirectoryContext domain, [NotNull] UserName userName)
	{
		Logger.Debug($"Getting {userName.AccountName} domain user...");
		Credentials adminCredentials = domain.AdminCredentials;
		// Requests for the domain's own admin account, matched by NT account or UPN, return the
		// stored admin User without any directory query.
		if (userName.AccountName.IsEqual(adminCredentials.User.NTAccount.Value) ||
			userName.AccountName.IsEqual(adminCredentials.User.UserPrincipalName))
			return adminCredentials.User;
		using ( PrincipalContext context = _acctMgmtFactory.CreatePrincipalContext(domain.DomainName, adminCredentials) )
			return FindUser(userName.AccountName, context, GetIdentityType(userName.Type));
	}

	public IReadOnlyCollection<User> GetUsersWithRecentlyBadPassword()
	{
		try
		{
			using ( PrincipalContext ctx = _acctMgmtFactory.GetPrincipalContext() )
			{
				DateTime now = _env.NowDateTime;
				// Matches accounts whose last bad password attempt is at or after now minus
				// ExaminingDaysRange days; with a range of 7 on the 10th, anything from the 3rd at
				// the same time onward matches. ToList runs inside the using block so the search
				// is enumerated while the context is still open.
				return UserPrincipal.FindByBadPasswordAttempt(ctx, now.AddDays(-_settings.ExaminingDaysRange), MatchType.GreaterThanOrEquals)
				                    .Select(i => ToUser(i.DistinguishedName.GetDnsDomainName(), i, GetCurrentUserCached().Sid))
				                    .ToList();
			}
		}
		catch (SystemException ex)
		when ( ex is PrincipalException || ex is DirectoryServicesCOMException || ex is System.Configuration.ConfigurationException )
		{
			// Principal, directory COM and configuration failures are wrapped together with the
			// inner exception.
			throw new ServiceException(ErrorMessages.GetResourceString19(), ex);
		}
		catch ( System.Runtime.InteropServices.COMException )
		{
			// Any other COM failure gets a different message, and the original exception is not
			// attached.
			throw new ServiceException(ErrorMessages.GetResourceString43());
		}
	}

	public void Unlock([NotNull] User user, [NotNull] Credentials creds)
	{
		try
		{
			// The account is resolved by SAM account name in the user's own domain with the
			// supplied credentials, so the unlock runs under those credentials.
			using ( PrincipalContext ctx = _acctMgmtFactory.CreatePrincipalContext(user.DomainName, creds) )
				GetUserPrincipal(ctx, user.Name, IdentityType.SamAccountName)
				           .UnlockAccount();
		}
		catch ( System.Runtime.InteropServices.COMException )
		{
			throw new ServiceException(ErrorMessages.GetResourceString43());
		}
	}

	[NotNull]
	public User GetUserBySid([NotNull] string sid)
	{
		Logger.Debug($"Finding user with sid='{sid}'...");
		try
		{
			// Only the SID text is parsed; no directory lookup happens, so the User holds just the
			// SID. Malformed SID text raises ArgumentException, which is mapped to a message
			// naming the input.
			return new User(new SecurityIdentifier(sid));
		}
		catch ( ArgumentException )
		{
			throw new ServiceException($"Failed to from sid '{sid}'");
		}
		catch ( SystemException ex )
		{
			throw new ServiceException(ex.Message);
		}
	}

	public IDisposable Impersonate(Credentials userCredentials)
	{
		return Impersonate(userCredentials, true, 9);
	}

	public IDisposable Impersonate(Credentials userCredentials, bool useAsCurrent, int restrictions)
	{
		// The check relies on IsCurrent, which ToUser sets from the cached current user's SID.
		if ( userCredentials.User.IsCurrent )
			throw new InvalidOperationException("Impersonation is not allowed with current credentials.");
		Logger.Debug($"Try logon with {userCredentials.User.NTAccount}");
		SafeNativeHandle token = null;
		SafeNativeHandle tokCurrent;
		try
		{
			bool returnValue = LogonNative.LogonUser(
				userCredentials.User.Name, userCredentials.User.DomainName,
				userCredentials.Password, restrictions, 0, out token);
			string message = ErrorMessages.GetResourceString13().AsFormat(userCredentials.User.Name);
			Utils.ThrowForLastWin32Error(returnValue, message);
			// With useAsCurrent set, the logon token is duplicated and only the copy is returned,
			// so the original is released in finally; otherwise the logon token itself goes to the
			// scope and is not disposed here.
			if ( useAsCurrent )
				Utils.ThrowForLastWin32Error(LogonNative.DuplicateToken(token, 2, out tokCurrent), ErrorMessages.GetResourceString13().AsFormat(userCredentials.User.Name));
			else
			{
				tokCurrent = token;
			}
		}
		finally
		{
			// Runs even when logon or duplication throws, so the original handle is released on
			// every path where useAsCurrent is true.
			if ( useAsCurrent && token != null )
				token.Dispose();
		}
		return new ImpersonationScope(tokCurrent);
	}

	[NotNull]
	public Credentials Authentificate(string userDomain, [NotNull] UserName userName, string password)
	{
		Logger.Debug($"Authentificating... username: '{userName.AccountName}'");
		// Resolved before validation, so an unsupported name type throws ArgumentException before
		// any network call.
		IdentityType identityType = GetIdentityType(userName.Type);
		// A failed LDAP bind never returns normally: processUnauthorized throws on every path,
		// either an AccountException describing the account state or a ServiceException.
		try
		{ ValidateLdapCredentials(userDomain, userName.AccountName, password); }
		catch ( System.Runtime.InteropServices.COMException ex )
		{ processUnauthorized(userName.AccountName, userName.DomainName, userDomain, identityType, ex); }
		// After a successful bind, a context built from the user's own name and password loads the
		// directory record, and the password is kept in the returned Credentials.
		using ( PrincipalContext context = _acctMgmtFactory.CreatePrincipalContext(userName.DomainName, userName.AccountName, password) )
			return new Credentials(FindUser(userName.AccountName, context, identityType), password);
	}

	[NotNull] public object GetUserEntry([NotNull] User user, [NotNull] Credentials userCredentials, out IDisposable disposable)
	{
		// Created outside the try so it can be disposed on failure; on success it is handed to the
		// caller through the out parameter, who must dispose it after using the returned entry.
		PrincipalContext ctx = _acctMgmtFactory.CreatePrincipalContext(user.DomainName, userCredentials);
		try
		{
			var obj = GetUserPrincipal(ctx, user.NTAccount.Value, IdentityType.SamAccountName).GetUnderlyingObject();
			disposable = ctx;
			return obj;
		}
		catch
		{
			ctx.Dispose();
			throw;
		}
	}

	[NotNull]
	private User GetCurrentUserCached()
	{
		// Double-checked locking: the volatile field allows a lock-free fast path, and the second
		// check inside the lock stops two threads from both resolving the user.
		if ( _currentUser != null )
			return _currentUser;
		lock ( _lock )
		{
			if ( _currentUser != null )
				return _currentUser;
			try
			{
				_currentUser = GetCurrentUser();
			}
			catch (ServiceException ex)
			{
				// If this fails, just send my current credentsials
				Logger.Debug(ex.ToString());
				// Falls back to the environment's credentials when the directory lookup fails, so
				// the cache is always filled and later calls never retry the lookup.
				_currentUser = _env.GetCurrentCredentials().User;
			}
		}
		return _currentUser;
	}

	[NotNull]
	protected User GetCurrentUser()
	{
		UserPrincipal u;
		SecurityIdentifier sid;
		IdentityReference accName;
		try
		{
			// Any SystemException here, including a failed SID translation, becomes a
			// ServiceException; GetCurrentUserCached and IsCurrentUserAvailable depend on that
			// type.
			u = UserPrincipal.Current;
			sid = u.Sid;
			accName = u.Sid.Translate(typeof(NTAccount));
		}
		catch ( SystemException ex )
		{
			throw new ServiceException(ErrorMessages.GetResourceString40(), ex);
		}
		// The domain part of the translated DOMAIN\name account string becomes the User's domain
		// name.
		UserName userName = UserName.Parse(accName.Value);
		return ToUser(userName.DomainName, u, sid);
	}

	protected void ValidateLdapCredentials(string userDomain, string username, string password)
	{
		try
		{
			// FastBind skips extra object checks, so reading NativeObject is what forces the bind
			// and the credential check.
			using ( DirectoryEntry de = new DirectoryEntry($"LDAP://{userDomain}", username, password, AuthenticationTypes.Secure | AuthenticationTypes.FastBind) )
			{
				var _ = de.NativeObject;
			}
		}
		catch (System.Runtime.InteropServices.COMException ex) when (ex.ErrorCode != -2147023570)
		{
			// A COM error with the one excluded code lets the method return normally; any other
			// becomes a ServiceException naming the domain.
			throw new ServiceException(ErrorMessages.GetResourceString45().AsFormat(userDomain));
		}
	}

	[NotNull]
	protected User FindUser([NotNull] string userName, [NotNull] PrincipalContext acctMgmtContext, IdentityType identityType)
	{
		// The principal is disposed after ToUser has copied its fields into a new User.
		using ( UserPrincipal principal = GetUserPrincipal(acctMgmtContext, userName, identityType) )
			try
			{ return ToUser(principal.DistinguishedName.GetDnsDomainName(), principal, GetCurrentUserCached().Sid); }
			catch ( SystemException ex )
			{ throw new ServiceException(ErrorMessages.GetResourceString19(), ex); }
	}

	private static IdentityType GetIdentityType(UserName.NameType type)
	{
		// Only these two name types are mapped; any other throws ArgumentException.
		switch ( type )
		{
			case UserName.NameType.DomainNameType: 	  return IdentityType.SamAccountName;
			case UserName.NameType.LogonNameType: 	  return IdentityType.UserPrincipalName;
			default: throw new ArgumentException("User name type is invalid.");
		}
	}

	[NotNull]
	private User ToUser(string domainName, [NotNull] UserPrincipal up, [CanBeNull] SecurityIdentifier currentUserSid)
	{
		// IsCurrent uses SID equality, so with a null currentUserSid it is false for any principal
		// that has a SID.
		User user = new User(domainName, up.SamAccountName, up.UserPrincipalName, up.Sid)
		{
			IsLockedOut = up.IsAccountLockedOut(),
			Enabled = up.Enabled,
			IsCurrent = currentUserSid == up.Sid
		};
		return user;
	}

	private void processUnauthorized(string username, string userDomain, string domain, IdentityType type, System.Runtime.InteropServices.COMException exception)
	{
		// If the current user cannot be resolved, the account state is not queried and the generic
		// error is thrown with the original COM exception.
		if ( !IsCurrentUserAvailable() )
			throw new ServiceException(ErrorMessages.GetResourceString06(), exception);

		try
		{
			using ( PrincipalContext context = _acctMgmtFactory.GetPrincipalContext() )
			{
				// The account is read with the process's ambient context, because the supplied
				// password has just failed.
				User user = FindUser(username, context, type);
				if ( user.IsLockedOut )
					throw new AccountException(AccountError.LockedOut);
				if ( user.Enabled == false )
					throw new AccountException(AccountError.Disabled);
				// An enabled account found by SAM name whose two domain values match is reported
				// as expired; for example, a CORP name checked against CORP that is neither locked
				// nor disabled yields Expired.
				if ( type == IdentityType.SamAccountName && userDomain.IsEqual(domain) && user.Enabled == true )
					throw new AccountException(AccountError.Expired);
			}
		}
		catch ( AccountException )
		{ throw; }
		catch ( ServiceException )
		{
			// Lookup failures fall back to the generic message with the original COM error, while
			// AccountException passes through unchanged above.
			throw new ServiceException(ErrorMessages.GetResourceString06(), exception);
		}
		// Reached when the account is found but none of the states above apply.
		throw new ServiceException(ErrorMessages.GetResourceString06(), exception);
	}

	private bool IsCurrentUserAvailable()
	{
		try
		{
			GetCurrentUser();
		}
		catch (ServiceException)
		{
			return false;
		}
		return true;
	}

	[CanBeNull] private readonly IPrincipalContextProvider _acctMgmtFactory;
	[CanBeNull]
	private readonly IEnvironment _env;
	private readonly ISettings _settings;
	private readonly object _lock = new object();
	[CanBeNull] private volatile User _currentUser;
}
