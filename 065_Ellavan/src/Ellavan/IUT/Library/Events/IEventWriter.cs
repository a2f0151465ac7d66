using Ellavan.PEA.Library.Events;

namespace Ellavan.IUT.Library.Events
{
    /// <summary>
    /// Writes events and remembers whether any of them were errors or warnings, so the caller can
    /// set a final status.
    /// </summary>
    public interface IEventWriter
    {
        /// <summary>
        /// Writes an event.
        /// </summary>
        /// <param name="event">Event.</param>
        void WriteEvent(Event @event);

        /// <summary>
        /// Whether there were any errors.
        /// </summary>
        bool WasErrors { get; }

        /// <summary>
        /// Whether there were any warnings.
        /// </summary>
        bool WasWarnings { get; }
    }

}
