using System;

namespace Ellavan.Common.Sit.Keys
{
    public sealed class ContainerKey : IEquatable<ContainerKey>
    {
        public ContainerKey(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }

        public bool Equals(ContainerKey other)
        {
            return other != null && other.Id == Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ContainerKey);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
