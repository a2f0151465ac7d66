using System;
using System.DirectoryServices.Protocols;

namespace Ellavan.IUT.Library.Factories
{
	/// <summary>
	/// Searches one domain controller over LDAP (System.DirectoryServices.Protocols) below a root
	/// DN, in pages, as the current (impersonated) identity.
	/// </summary>
	public sealed class LightweightDirectorySearcher : IDisposable
	{
		private readonly LdapConnection _connection;
		private readonly string _root;

		public LightweightDirectorySearcher(string server, string root)
		{
			_root = root;
			_connection = new LdapConnection(new LdapDirectoryIdentifier(server));
			_connection.AuthType = AuthType.Negotiate;
			_connection.SessionOptions.ProtocolVersion = 3;
			_connection.SessionOptions.ReferralChasing = ReferralChasingOptions.None;
		}

		public int PageSize { get; set; } = 1000;

		public string Filter { get; set; }

		public string[] PropertiesToLoad { get; set; }

		public TimeSpan ServerTimeLimit { get; set; } = TimeSpan.FromMinutes(20);

		/// <summary>
		/// Every entry below the root that matches the filter, read page by page while enumerating.
		/// </summary>
		public SearchResults FindAll()
		{
			return new SearchResults(_connection, CreateRequest(), PageSize, ServerTimeLimit);
		}

		/// <summary>
		/// The first matching entry, or null.
		/// </summary>
		public SearchResultEntry FindOne()
		{
			SearchRequest request = CreateRequest();
			request.SizeLimit = 1;
			var response = (SearchResponse)_connection.SendRequest(request, ServerTimeLimit);
			return response.Entries.Count > 0 ? response.Entries[0] : null;
		}

		private SearchRequest CreateRequest()
		{
			return new SearchRequest(_root, Filter, SearchScope.Subtree, PropertiesToLoad);
		}

		public void Dispose()
		{
			_connection.Dispose();
		}
	}
}
