using System;

namespace Ellavan.Common.CollectorStatistics
{
    /// <summary>
    /// Marks a property as a sent value under the given key; a property holding an object is
    /// sent as a group of that object's own marked properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StatisticsValueAttribute : Attribute
    {
        public StatisticsValueAttribute(string name, string frame)
        {
            Name = name;
            Frame = frame;
        }

        public string Name { get; }

        public string Frame { get; }
    }
}
