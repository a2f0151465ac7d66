using System;

namespace Ellavan.Common.SitLib.Management
{
    /// <summary>
    /// One collection (monitored object) whose state-in-time data goes to its database.
    /// </summary>
    public sealed class SitCollection
    {
        public SitCollection(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }
    }
}
