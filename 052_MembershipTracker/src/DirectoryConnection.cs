#region Using Directives

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

using MembershipTracker.AD;
using MembershipTracker.Tracing;

#endregion

/// <summary>
/// Represents an ADObject that is a domain in the hierarchy and is returned from Directory Service queries.
/// </summary>
internal sealed class DirectoryConnection : DirectoryService, IDirectorySource, IDirectoryConnection, IDisposable, INamedObject
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryConnection"/> class.
    /// </summary>
    /// <param name="domainContext">The domain context.</param>
    public DirectoryConnection(DomainContext domainContext)
    {
        // The context supplies the domain name and credentials for every later lookup; nothing is
        // resolved until a member asks for it.
        this.domainContext = domainContext;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryConnection"/> class.
    /// </summary>
    /// <param name="domainContext">The domain context.</param>
    /// <param name="domainDomainName">Name of the domain DNS.</param>
    public DirectoryConnection(DomainContext domainContext, string domainDomainName)
        : this(domainContext)
    {
        this.domainDomainName = domainDomainName;
    }

    #endregion


    #region Protected Methods

    /// <summary>
    /// Releases the un managed resources.
    /// </summary>
    protected override void ReleaseUnManagedResources()
    {
        // The Domain is created lazily by GetDomain, so it may never have been opened; nulling it
        // keeps a second release from disposing it twice.
        if (domain != null)
        {
            domain.Dispose();
            domain = null;
        }

        base.ReleaseUnManagedResources();
    }

    /// <summary>
    /// Creates the directory entry of the domain.
    /// </summary>
    /// <returns></returns>
    protected override DirectoryEntry CreateEntry()
    {
        // Each call returns the entry of the cached Domain, opening that Domain on first use.
        return GetDomain().GetDirectoryEntry();
    }

    #endregion

    #region IDirectorySource Members

    /// <summary>
    /// Gets the name of the domain.
    /// </summary>
    /// <returns></returns>
    public override string GetName()
    {
        return domainContext.GetDomain();
    }

    /// <summary>
    /// Gets the name of the domain.
    /// </summary>
    /// <returns></returns>
    public string GetDomainPath()
    {
        // Resolved once and cached; an empty name counts as unresolved and triggers the lookup
        // again.
        if (String.IsNullOrEmpty(domainDomainName))
        {
            try
            {
                // A failure here is only traced, so the fallback below still runs.
                DirectorySearchHelper.TryFindGroupSid(domainContext, out domainDomainName);
            }
            catch (Exception exception)
            {
                TraceLogger.TraceError("Unable to GetDomainName of {0}, exception: {1} ",
                    new object[] { domainContext.GetDomain(), exception.ToString() });
            }
                                
            // Falls back to the context's domain name, so callers always get a non-empty value
            // when that name is set.
            if (string.IsNullOrEmpty(this.domainDomainName))
            {
                this.domainDomainName = domainContext.GetDomain();
            }
        }
        
        return domainDomainName;
    }

    /// <summary>
    /// Gets the domain controllers.
    /// </summary>
    /// <returns></returns>
    public IList<IGlobalCatalogConnection> GetConnections()
    {
        // Filtered once and cached; the list is shared by every caller and never refreshed.
        if (domainControllers == null)
        {
            domainControllers = new List<IGlobalCatalogConnection>();

            var dcs = GetForestContext().GetConnections();
            foreach (IGlobalCatalogConnection dc in dcs)
            {
                try
                {
                    // Keeps only catalogs whose host name matches the domain name, ignoring case;
                    // a catalog that throws is traced and left out rather than failing the whole
                    // list.
                    if (dc.GetHostName().Equals(domainContext.GetDomain(), StringComparison.OrdinalIgnoreCase))
                    {
                        domainControllers.Add(dc);
                    }
                }
                catch (Exception exception)
                {
                    TraceLogger.TraceError("Unable to filter domain controller {0} based on type, exception: {1} ",
                        new object[] { dc.GetName(), exception.ToString() });
                }
            }
        }

        return domainControllers;
    }
    #endregion


    #region Public Methods

    /// <summary>
    /// Gets the object SID.
    /// </summary>
    /// <returns>The object SID.</returns>
    public SecurityIdentity GetSearchRoot()
    {
        // Cached after the first read; each uncached call reads objectSid from a freshly created
        // entry.
        if (objectSID != null)
            return objectSID;
        else
            return objectSID = new SecurityIdentity(new ADPropertyBag2(CreateEntry().Properties).GetPropertyFirstValue<byte[]>("objectSid"));
    }

    /// <summary>
    /// Gets the forest context of the domain.
    /// </summary>
    public IDomainContext GetForestContext()
    {
        // The forest is looked up through the shared ForestLocator once per connection and reused.
        if (forest != null)
            return forest;
        else
            return forest = Singleton<ForestLocator>.GetInstance().FindOrCreateForest(domainContext);
    }

    #endregion

    #region Private Fields
    
    private readonly DomainContext domainContext;

    #endregion

    #region Private Methods

    /// <summary>
    /// Gets the domain.
    /// </summary>
    /// <returns></returns>
    private Domain GetDomain()
    {
        if (this.domain == null)
        {
            // Binds with the context's credentials; the Domain is kept and disposed in
            // ReleaseUnManagedResources.
            this.domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainContext.GetDomain(), domainContext.GetCredentials().UserName, domainContext.GetCredentials().Password));
        }
        
        return this.domain;
    }

    /// <summary>
    /// Gets the domain DNS.
    /// </summary>
    private string domainDomainName;

    /// <summary>
    /// Gets the domain object.
    /// </summary>
    /// <value>The domain object.</value>
    private Domain domain;

    private SecurityIdentity objectSID;
    IList<IGlobalCatalogConnection> domainControllers;
    private IDomainContext forest;

    #endregion
}
