/*
 * Reads every item of type TItem from a remote computer through the computer manager's component
 * provider. GetAllItems first resolves a session id and passes it to the provider: -1 unless TItem
 * carries the user-specific attribute, in which case the manager's current user session id is
 * used.
 */
using System.Collections.Generic;
using System.Reflection;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.Services.API.Queries.Common
{
    /// <summary>
    /// A source reader of the items from a remote source.
    /// </summary>
    /// <typeparam name="TItem">A type of item.</typeparam>
    public class RemoteItemsReader<TItem> : IItemsReader<TItem>
    {
        private readonly Remoting.IComponentProvider _componentProvider;
        private readonly Computer _computer;
        private readonly Network.IComputerManager _computerManager;

        public RemoteItemsReader(Computer computer, Network.IComputerManager computerManager)
        {
            // The provider is read once here, so the reader keeps this instance even if the
            // manager later exposes a different one.
            _componentProvider = computerManager.ComponentProvider;
            _computer = computer;
            _computerManager = computerManager;
        }

        /// <summary>
        /// Gets all objects from from the place where we store them.
        /// </summary>
        /// <returns>A enumerable collection of objects.</returns>
        public IEnumerable<TItem> GetAllItems()
        {
            var sessionId = GetSessionId();
            return _componentProvider.GetComponents<TItem>(sessionId);
        }

        private int GetSessionId()
        {
            // Stays -1 for item types without the user-specific attribute.
            var sessionId = -1;
            if (IsSessionRequired(typeof(TItem)))
            {
                try
                {
                    sessionId = _computerManager.UserSessionId;
                }
                catch (Infrastructure.API.Services.ServiceException ex)
                {
                    // Rewraps the failure with a message naming the pluralized type name and the
                    // computer's log name, keeping the original exception as the inner one.
                    throw new Infrastructure.API.Services.ServiceException(Resources2.GetText1().AsFormat(typeof(TItem).Name.MakePluralIfRequired(0), _computer.GetLogName()), ex);
                }
            }
            return sessionId;
        }

        private bool IsSessionRequired(System.Type type)
        {
            return type.GetCustomAttribute<Remoting.UserSpecificAttribute>() != null;
        }
    }
}
