namespace Ellavan.Common.Logger.ObjectModel.HeaderFormatting
{
    public enum HeaderConditions
    {
        /// <summary>A header goes before a message whose type differs from the one before it.</summary>
        DifferentTypeFromPreviousMessage
    }

    /// <summary>
    /// When a directory listener writes a header line, and what the line says.
    /// </summary>
    public sealed class HeaderOptions
    {
        public HeaderOptions(HeaderConditions condition, DefaultHeaderMessageProvider messageProvider)
        {
            Condition = condition;
            MessageProvider = messageProvider;
        }

        public HeaderConditions Condition { get; }

        public DefaultHeaderMessageProvider MessageProvider { get; }
    }
}
