using System;

namespace Ellavan.Common.Sit.Keys
{
    /// <summary>
    /// An item (a monitored server) of a container, known by its name within the container.
    /// </summary>
    public sealed class ItemKey : IEquatable<ItemKey>
    {
        public ItemKey(ContainerKey container, string name)
        {
            Container = container;
            Name = name;
        }

        public ContainerKey Container { get; }

        public string Name { get; }

        public bool Equals(ItemKey other)
        {
            return other != null && Equals(other.Container, Container)
                && StringComparer.OrdinalIgnoreCase.Equals(other.Name, Name);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ItemKey);
        }

        public override int GetHashCode()
        {
            return Container.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty);
        }
    }
}
