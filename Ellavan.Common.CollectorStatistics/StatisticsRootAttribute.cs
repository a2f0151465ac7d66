using System;

namespace Ellavan.Common.CollectorStatistics
{
    /// <summary>
    /// Marks a class as a statistics record: its name and the frame (table group) it is sent in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StatisticsRootAttribute : Attribute
    {
        public StatisticsRootAttribute(string name, string frame)
        {
            Name = name;
            Frame = frame;
        }

        public string Name { get; }

        public string Frame { get; }
    }
}
