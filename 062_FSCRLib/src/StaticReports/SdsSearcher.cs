/*
 * Runs paged LDAP subtree searches against one directory server and streams back the matching
 * entries. The constructor opens a Negotiate-authenticated LDAP v3 connection with referral
 * chasing off, and the filter and attribute names are set before searching. FindAll works out the
 * search roots and hands a request for each root to the nested paged reader. On the global catalog
 * port the roots are every partition, with nested ones pruned; on other ports the only root is the
 * default naming context. The paged reader keeps resending the request with the server's cookie
 * until no pages remain. FindOne takes the first entry, and Dispose closes the single connection
 * that every root and page shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices.Protocols;
using FSCRLib.ClusterManagement;

namespace FSCRLib.StaticReports
{
    internal partial class SdsSearcher : IDisposable
    {
        /// <summary>
        /// SearchRoots switches to searching all partitions only when the port equals this exact
        /// value.
        /// </summary>
        internal const int GcPort = 3268;

        internal const int LdapPort = 389;

        string ldapServer;

        LdapConnection connection;

        int port;

        bool disposed;

        string filter;

        /// <summary>
        /// Number of entries requested per page; each page is one SendRequest round trip in
        /// PagedResultReader.
        /// </summary>
        int pageSize = 1000;

        StringCollection propertiesToLoad = new StringCollection();

        public SdsSearcher(string serverName, int p)
        {
            ldapServer = serverName;
            port = p;

            this.connection = new LdapConnection(new LdapDirectoryIdentifier(serverName, p));

            connection.AuthType = AuthType.Negotiate;
            connection.SessionOptions.ProtocolVersion = 3;
            // With referral chasing off, results come only from the server named here and not from
            // servers it refers to.
            connection.SessionOptions.ReferralChasing = ReferralChasingOptions.None;
        }

        /// <summary>
        /// A null props would make StringCollection.AddRange throw.
        /// </summary>
        public SdsSearcher(string serverName, string filter, string[] props)
            : this(serverName)
        {
            this.filter = filter;
            this.propertiesToLoad.AddRange(props);
        }

        public string LdapServer
        {
            get { return ldapServer; }
        }

        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        public StringCollection PropertiesToLoad
        {
            get { return propertiesToLoad; }
        }

        public void Probe()
        {
            // Enumerates SearchRoots into a list and discards it, so the directory lookups run now
            // and any failure to reach the server surfaces at this call.
            List<string> l = new List<string>(SearchRoots);
        }
        
        public IEnumerable<string> SearchRoots
        {
            get
            {
                // On the global catalog port every partition is a candidate root; on any other
                // port only the server's default naming context is searched.
                if (this.port == GcPort)
                {
                    return FixSearchRoots(ADHelper.EnumeratePartitions(this.ldapServer));
                }
                return new string[] { ADHelper.GetDefaultNamingContext(this.ldapServer) };
            }
        }

        /// <summary>
        /// Keeps each root unless it ends, as a case-sensitive string suffix, with a root already
        /// kept. For example, from DC=corp,DC=com followed by DC=eu,DC=corp,DC=com, only the first
        /// survives. The test is one-way: a parent listed after its child does not end with the
        /// child, so both stay.
        /// </summary>
        private IEnumerable<string> FixSearchRoots(IEnumerable<string> searchRoots)
        {
            string FullPath = null;

            List<string> result = new List<string>();
            foreach (string item in searchRoots)
            {
                bool FoundSubdomain = false;

                FullPath = item;

                foreach (string value in result)
                {
                   
                    if (FullPath.EndsWith(value))
                    {
                        FoundSubdomain = true;
                        break;
                    }

                }

                if (!FoundSubdomain)
                {
                    result.Add(FullPath);
                }

            }
            return result;
        }
		
		/// <summary>
		/// Executes the search and returns the SearchResultEntry collection
		/// </summary>
		public IEnumerable FindAll()
		{
            // As an iterator, this runs nothing until enumerated. Then the roots are resolved
            // once, and each root's entries are yielded in full before the next root is searched;
            // an entry found under two roots is yielded twice.
            string[] PropertiesArray = new string[this.propertiesToLoad.Count];

            this.propertiesToLoad.CopyTo(PropertiesArray, 0);
            
            List<string> roots = new List<string>(SearchRoots);
            
            foreach (string root in roots)
            {
                // A new request is built for each root, because PagedResultReader attaches its
                // paging control to the request it is given.
                SearchRequest request = new SearchRequest(
                    root,
                    this.filter,
                    SearchScope.Subtree,
                    PropertiesArray);

                foreach (object entry in new PagedResultReader(connection, request, pageSize))
                {
                    yield return entry;
                }
            }
		}
		
		/// <summary>
		/// Executes the search and returns the first matching SearchResultEntry if found, otherwise returns null
		/// </summary>
		public SearchResultEntry FindOne()
		{
			// Returning ends the iteration early, so fetching stops as soon as one entry arrives;
			// null means that no root returned any entry.
			foreach (SearchResultEntry entry in this.FindAll())
			{
				return entry;
			}
			return null;
		}
		
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Errors from closing the connection are swallowed. The disposed flag is set even when
            // disposing is false, so a later Dispose(true) will not close the connection.
            if (!this.disposed)
            {
                if (disposing && this.connection != null)
                {
                    try
                    {
                        this.connection.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            this.disposed = true;
        }

        private sealed class PagedResultReader : IEnumerable
        {
            LdapConnection connection;

            SearchRequest request;

            PageResultRequestControl pageControl;

            /// <summary>
            /// Each page request waits up to five minutes before SendRequest gives up.
            /// </summary>
            TimeSpan timeout = new TimeSpan(0, 5, 0);

            public PagedResultReader(LdapConnection connection, SearchRequest request, int pageSize)
            {
                this.connection = connection;
                this.request = request;
                // The same control object stays on the request, so updating its Cookie below
                // changes what the next SendRequest asks for.
                this.pageControl = new PageResultRequestControl(pageSize);
                request.Controls.Add(this.pageControl);
            }

            public IEnumerator GetEnumerator()
            {
                // Under LDAP paged results an empty cookie marks the last page, which ends the
                // loop; a response without a paging control leaves the previous cookie in place.
                do
                {
                    SearchResponse response = (SearchResponse)this.connection.SendRequest(this.request, this.timeout);

                    foreach (DirectoryControl control in response.Controls)
                    {
                        PageResultResponseControl pageResponse = control as PageResultResponseControl;
                        if (pageResponse != null)
                        {
                            // Copying the server's cookie into the request control makes the next
                            // loop iteration fetch the following page.
                            this.pageControl.Cookie = pageResponse.Cookie;
                            break;
                        }
                    }

                    foreach (SearchResultEntry entry in response.Entries)
                    {
                        yield return entry;
                    }
                }
                while (this.pageControl.Cookie.Length != 0);
            }
        }
    }
}
