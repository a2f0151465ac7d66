/*
 * Reads items of type T0 from a computer once and caches them. The first GetAllItems call runs
 * ReadItems, which picks a fetcher. If T0 carries RequiredImpersonationAttribute and the context
 * user is not the current one, the fetch runs inside the user manager's impersonation; otherwise
 * it runs directly. Either fetcher creates an inner reader through the factory, copies its items
 * into an array and then releases the reader. Later calls return that same array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Security;

sealed class LazyItemsReader<T0> : IItemsReader<T0>
{
    private readonly IItemsReaderFactory factory;

    private readonly Computer computer;

    private readonly ExaminingContext context;

    private readonly IUserManager userManager;

    private readonly IComputerManager computerManager;

    private readonly Lazy<T0[]> items;

    public LazyItemsReader(IItemsReaderFactory factory, Computer computer, ExaminingContext context,
        IComputerManager computerManager, IUserManager userManager)
    {
        this.factory = factory;
        this.computer = computer;
        this.context = context;
        this.computerManager = computerManager;
        this.userManager = userManager;
        // In the default Lazy mode only one thread runs ReadItems, and if it throws, later calls
        // rethrow the same exception instead of retrying.
        this.items = new Lazy<T0[]>(() => this.ReadItems());
    }

    public IEnumerable<T0> GetAllItems()
    {
        return this.items.Value;
    }

    private static bool RequiresImpersonation(Type type)
    {
        return Attribute.GetCustomAttribute(type, typeof(RequiredImpersonationAttribute)) != null;
    }

    private T0[] ReadItems()
    {
        bool flag = RequiresImpersonation(typeof(T0));
        ItemsFetcher fetcher;
        // No impersonation is needed when the credentials already belong to the user the process
        // runs as.
        if (flag && !this.context.Credentials.User.IsCurrent)
        {
            fetcher = new ImpersonatedItemsFetcher(this.factory, this.userManager);
        }
        else
        {
            fetcher = new ItemsFetcher(this.factory);
        }

        return fetcher.FetchAll(this.computer, this.context.Credentials, this.computerManager,
            this.context.CancellationToken);
    }

    private class ItemsFetcher
    {
        private readonly IItemsReaderFactory factory;

        public ItemsFetcher(IItemsReaderFactory factory)
        {
            this.factory = factory;
        }

        public virtual T0[] FetchAll(Computer computer, Credentials credentials, IComputerManager computerManager,
            CancellationToken cancellationToken)
        {
            IItemsReader<T0> reader = Utils.CreateUsingCastleFactory<IItemsReader<T0>>(
                new Func<IItemsReader<T0>>(() => this.factory.Create<T0>(computer, credentials, computerManager)));

            T0[] result;
            try
            {
                // ToArray reads every item before the finally block releases the reader, so no
                // deferred enumeration outlives the reader.
                result = reader.GetAllItems().ToArray();
            }
            finally
            {
                this.factory.Release(reader);
            }

            return result;
        }
    }

    private sealed class ImpersonatedItemsFetcher : ItemsFetcher
    {
        private readonly IUserManager userManager;

        public ImpersonatedItemsFetcher(IItemsReaderFactory factory, IUserManager userManager) : base(factory)
        {
            this.userManager = userManager;
        }

        public override T0[] FetchAll(Computer computer, Credentials credentials, IComputerManager computerManager,
            CancellationToken cancellationToken)
        {
            T0[] result;
            // The scope is disposed after base.FetchAll returns or throws, so the reader is
            // created, read and released while impersonating.
            using (this.userManager.ImpersonateIfNotCurrent(credentials))
            {
                result = base.FetchAll(computer, credentials, computerManager, cancellationToken);
            }

            return result;
        }
    }
}
