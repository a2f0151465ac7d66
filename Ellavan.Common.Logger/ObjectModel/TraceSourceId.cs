using System;

namespace Ellavan.Common.Logger.ObjectModel
{
    /// <summary>
    /// The name a trace source is known by; two ids of the same name are the same source.
    /// </summary>
    public sealed class TraceSourceId : IEquatable<TraceSourceId>
    {
        public TraceSourceId(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public bool Equals(TraceSourceId other)
        {
            return other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TraceSourceId);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
