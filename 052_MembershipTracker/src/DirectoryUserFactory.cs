/*
 * Builds user objects either from a name and security identifier or from directory properties, and
 * wraps a user with its raw group identifiers into a new membership record. Domain names for
 * directory users come from the case-insensitive map, with the configured domain as fallback.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.AD;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

internal sealed class DirectoryUserFactory : IMembershipWriter
{
	private readonly string domain;

	private readonly CaseInsensitiveMap resolver;

	public DirectoryUserFactory(CaseInsensitiveMap resolver, string domain)
	{
		this.domain = domain;
		this.resolver = resolver;
	}

	public IUser2 CreateUser(string name, SecurityIdentity id)
	{
		// Only the identity is checked, because its SID string is read; the name is passed on as
		// given.
		if (id == null)
		{
			throw new ArgumentNullException(StringResolver.GetString(1705631688));
		}
		return new User(name, id.ToSidString(), domain);
	}

	public IUser2 CreateUser(IADProperties props)
	{
		string propertyFirstValue = props.GetPropertyFirstValue<string>(StringResolver.GetString(1705630390));
		SecurityIdentity security_identifier = new SecurityIdentity(props.GetPropertyFirstValue<byte[]>(StringResolver.GetString(1705630541)));
		string propertyFirstValue2 = props.GetPropertyFirstValue<string>(StringResolver.GetString(1705630365));
		// The lookup key is the prefix of the third property before the first occurrence of the
		// separator; if the separator is absent, IndexOf returns -1 and Substring throws.
		string text = resolver.Get(propertyFirstValue2.Substring(0, propertyFirstValue2.IndexOf(StringResolver.GetString(1705631126), StringComparison.Ordinal)));
		// An empty or missing mapping falls back to the configured domain.
		if (string.IsNullOrEmpty(text))
		{
			text = domain;
		}
		else
		{
			text = resolver.Get(propertyFirstValue2.Substring(0, propertyFirstValue2.IndexOf(StringResolver.GetString(1705631126), StringComparison.Ordinal)));
			if (string.IsNullOrEmpty(text))
			{
				TraceLogger.TraceWarning(StringResolver.GetString(1705631669), propertyFirstValue2, propertyFirstValue);
				return null;
			}
		}
		return new User(propertyFirstValue, security_identifier.ToSidString(), text);
	}

	public UserMembership CreateMembership(IUser2 user, IEnumerable<SecurityIdentity> memberOf)
	{
		// The record gets a fresh Guid and the current UTC time; if storing the groups throws, it
		// is disposed before the exception is rethrown, so the caller gets no partly built record.
		UserMembership disposable = new UserMembership(Guid.NewGuid(), user);
		try
		{
			disposable.SetRawGroups(memberOf);
			return disposable;
		}
		catch
		{
			disposable.Dispose();
			throw;
		}
	}
}
