namespace Ellavan.Common.Logger.ObjectModel
{
    /// <summary>
    /// The name of a trace source whose level is set apart from the logger's own.
    /// </summary>
    public sealed class TraceSourceId
    {
        public TraceSourceId(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
