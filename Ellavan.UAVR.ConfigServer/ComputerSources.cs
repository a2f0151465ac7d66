using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ComputerCollectionManagement.Interfaces;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;
using sessioninterfaces.ComputerCollectionTypes;

namespace Ellavan.UAVR.ConfigServer
{
    /// <summary>
    /// The computer sources of a managed object's ComputerCollectionItems: each item node holds its
    /// PlatformId and one source, a ComputerNameSource (Name) or an IPRangeSource (StartIP, EndIP
    /// as numbers, ExcludeRanges with ranges of the same form).
    /// </summary>
    public static class ComputerSources
    {
        public static IComputerSource2 Create(IACNode itemNode, SecuredAccount account)
        {
            int platformId = itemNode.GetAttributeInt32(ConfigSettingsConstants.PlatformIdAttribute, Platform.Windows);
            Platform platform = PlatformCollection.DefaulCollection.TryGetValue(platformId, out Platform known) ? known : new Platform(platformId, string.Empty);

            SharedObjectSource source;
            IACNode nameNode = itemNode.CheckChildByName(ConfigSettingsConstants.ComputerNameSourceNode);
            IACNode rangeNode = itemNode.CheckChildByName(ConfigSettingsConstants.IPRangeSourceNode);
            if (nameNode != null)
            {
                source = new ComputerNameSource(nameNode.GetAttributeString(ConfigSettingsConstants.ComputerNameSourceNameAttribute));
            }
            else if (rangeNode != null)
            {
                var rangeSource = new IPRangeSource { IncludeRange = ReadRange(rangeNode) };
                IACNode excluded = rangeNode.CheckChildByName(ConfigSettingsConstants.IPRangeSourceExcludeRangesNode);
                for (uint i = 0; excluded != null && i < excluded.ChildCount; i++)
                {
                    rangeSource.ExcludeRanges.Add(ReadRange(excluded.GetChildByIndex(i)));
                }
                source = rangeSource;
            }
            else
            {
                throw new NotSupportedException($"Computer collection item '{itemNode.Name}' holds no computer name or IP range source.");
            }

            return new ComputerSource(DiscoverySharedObject.CreateDiscoverySharedObject(platform, source), account);
        }

        private static IPRange ReadRange(IACNode node)
        {
            return new IPRange
            {
                StartIP = new IP(node.GetAttributeUInt32(ConfigSettingsConstants.IPRangeSourceStartIPAttribute)),
                EndIP = new IP(node.GetAttributeUInt32(ConfigSettingsConstants.IPRangeSourceEndIPAttribute))
            };
        }

        private sealed class ComputerSource : IComputerSource2
        {
            public ComputerSource(DiscoverySharedObject discoveryObject, SecuredAccount account)
            {
                DiscoveryObject = discoveryObject;
                Account = account;
            }

            public DiscoverySharedObject DiscoveryObject { get; }

            public SecuredAccount Account { get; }

            public ComputerSourceType Type => DiscoveryObject.Source is IPRangeSource ? ComputerSourceType.IPRange : ComputerSourceType.ComputerName;

            /// <summary>
            /// A name source gives its one computer; a range gives each address it keeps, in order.
            /// </summary>
            public IEnumerator<IComputerItem> GetEnumerator()
            {
                IEnumerable<string> names = DiscoveryObject.Source is IPRangeSource range
                    ? IPRangeSource.GetAllAddresses(range).Select(ip => ip.ToString())
                    : new[] { ((ComputerNameSource)DiscoveryObject.Source).Name };
                return names.Select(name => (IComputerItem)new ComputerItem(name)).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private sealed class ComputerItem : IComputerItem
        {
            public ComputerItem(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }

        /// <summary>
        /// Walks an enumerator once; an exception while moving on is handed to the error handler
        /// and ends the walk.
        /// </summary>
        public sealed class SafeEnumerator<T> : IEnumerable<T>, IEnumerator<T>
        {
            private readonly IEnumerator<T> inner;
            private readonly Action<Exception> onError;

            public SafeEnumerator(IEnumerator<T> inner, Action<Exception> onError)
            {
                this.inner = inner;
                this.onError = onError;
            }

            public T Current => inner.Current;

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                try
                {
                    return inner.MoveNext();
                }
                catch (Exception ex)
                {
                    onError(ex);
                    return false;
                }
            }

            public void Reset() => inner.Reset();

            public void Dispose() => inner.Dispose();

            public IEnumerator<T> GetEnumerator() => this;

            IEnumerator IEnumerable.GetEnumerator() => this;
        }
    }
}
